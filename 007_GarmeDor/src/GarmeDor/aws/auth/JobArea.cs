/*
 * Job area choices; the default value 0 is JobAreaNotSelected.
 */
namespace GarmeDor.models.auth
{
	public enum JobArea
	{
		JobAreaNotSelected,
		AnimationVfx,
		GameVrArDevelopment,
		AdvertisementCommunication,
		Academic,
		SportsHealth,
		Other
	}
}
