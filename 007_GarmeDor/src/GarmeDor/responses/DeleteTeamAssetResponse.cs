/*
 * Its single DeleteTeamAsset property holds the returned RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class DeleteTeamAssetResponse {
		public RmpAsset DeleteTeamAsset { get; set; }
	}
}
