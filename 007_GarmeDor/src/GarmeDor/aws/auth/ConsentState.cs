/*
 * Consent answer with Unknown first, so the default value means Unknown.
 */
namespace GarmeDor.models.auth
{
	public enum ConsentState
	{
		Unknown,
		Accepted,
		Declined
	}
}
