/*
 * Its single UpdateAssetGroup property holds the returned RmpAssetGroup.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class UpdateAssetGroupResponse {
		public RmpAssetGroup UpdateAssetGroup { get; set; }
	}
}
