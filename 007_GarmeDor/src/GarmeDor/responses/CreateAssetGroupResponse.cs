/*
 * Wraps one RmpAssetGroup, the created group, under CreateAssetGroup.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CreateAssetGroupResponse {
		public RmpAssetGroup CreateAssetGroup { get; set; }
	}
}
