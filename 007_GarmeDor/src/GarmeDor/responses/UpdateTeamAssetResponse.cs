/*
 * Its single UpdateTeamAsset property holds the returned RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class UpdateTeamAssetResponse {
		public RmpAsset UpdateTeamAsset { get; set; }
	}
}
