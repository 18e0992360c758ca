/*
 * Its single OnAssetEvent property holds the received RmpAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class OnAssetEventResponse {
		public RmpAsset OnAssetEvent { get; set; }
	}
}
