/*
 * Response holder with one property carrying the copy-sample-assets result.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CopySampleAssetsToNewSceneResponse {
		public RmpCopySampleAssetsResult CopySampleAssetsToNewScene { get; set; }
	}
}
