/*
 * Same asset payload as CreateAssetResponse, keyed CreateAssetV2 instead.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CreateAssetV2Response {
		public RmpAsset CreateAssetV2 { get; set; }
	}
}
