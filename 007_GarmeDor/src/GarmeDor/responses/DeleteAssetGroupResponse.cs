/*
 * Its single DeleteAssetGroup property holds the returned RmpAssetGroup.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class DeleteAssetGroupResponse {
		public RmpAssetGroup DeleteAssetGroup { get; set; }
	}
}
