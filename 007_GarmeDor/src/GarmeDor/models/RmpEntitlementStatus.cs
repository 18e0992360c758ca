/*
 * Entitlement states NONE, PAID and REFUNDED; NONE is the default.
 */
namespace GarmeDor.models
{
	public enum RmpEntitlementStatus
	{
		NONE,
		PAID,
		REFUNDED
	}
}
