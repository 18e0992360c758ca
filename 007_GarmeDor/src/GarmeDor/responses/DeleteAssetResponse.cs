/*
 * Its single DeleteAsset property holds the returned RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class DeleteAssetResponse {
		public RmpAsset DeleteAsset { get; set; }
	}
}
