/*
 * Same shape as CreateAssetGroupResponse, under the V2 property name.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CreateAssetGroupV2Response {
		public RmpAssetGroup CreateAssetGroupV2 { get; set; }
	}
}
