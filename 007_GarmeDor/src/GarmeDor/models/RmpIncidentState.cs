/*
 * Incident states from investigating (0) to resolved (3), with lower-case names.
 */
namespace GarmeDor.models
{
	public enum RmpIncidentState
	{
		investigating,
		identified,
		monitoring,
		resolved
	}
}
