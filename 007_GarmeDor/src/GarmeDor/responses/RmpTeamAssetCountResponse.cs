/*
 * Carries the team asset count under the property GetTeamAssetsCount.
 */
namespace GarmeDor.models.responses {
	internal class RmpTeamAssetCountResponse {
		public RmpTeamAssetCount GetTeamAssetsCount { get; set; }
	}
}
