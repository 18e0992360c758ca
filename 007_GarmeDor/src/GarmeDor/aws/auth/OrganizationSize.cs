/*
 * Organization size brackets; the default value 0 is OrgSizeNotSelected.
 */
namespace GarmeDor.models.auth
{
	public enum OrganizationSize
	{
		OrgSizeNotSelected,
		One,
		TwoPlus,
		ElevenPlus,
		FiftyPlus,
		TwoHundredPlus,
		FiveHundredPlus
	}
}
