/*
 * Top-up statuses; PENDING is 0, so it is the default.
 */
namespace GarmeDor.models
{
	public enum TopUpStatus
	{
		PENDING,
		COMPLETED,
		FAILED
	}
}
