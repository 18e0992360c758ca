/*
 * Its single UpdateAsset property holds the returned RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class UpdateAssetResponse {
		public RmpAsset UpdateAsset { get; set; }
	}
}
