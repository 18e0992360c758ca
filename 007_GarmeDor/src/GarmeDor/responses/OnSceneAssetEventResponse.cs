/*
 * Its single OnSceneAssetEvent property holds the received RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class OnSceneAssetEventResponse {
		public RmpAsset OnSceneAssetEvent { get; set; }
	}
}
