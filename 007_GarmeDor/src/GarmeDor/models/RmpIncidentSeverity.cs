/*
 * Incident severities in declaration order, from info (0) to critical (5).
 */
namespace GarmeDor.models
{
	public enum RmpIncidentSeverity
	{
		info,
		maintenance,
		notice,
		minor,
		major,
		critical
	}
}
