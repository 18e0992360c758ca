/*
 * Order statuses; PENDING is 0, so it is the default value.
 */
namespace GarmeDor.models
{
	public enum RmpOrderStatus
	{
		PENDING,
		COMPLETED,
		FAILED
	}
}
