/*
 * Carries a created team asset as one RmpAsset object.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CreateTeamAssetResponse {
		public RmpAsset CreateTeamAsset { get; set; }
	}
}
