/*
 * Its single SyncSceneAssetChanges property holds the returned RmpAssetChanges.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class SyncSceneAssetChangesResponse {
		public RmpAssetChanges SyncSceneAssetChanges { get; set; }
	}
}
