/*
 * Carries a scene's asset changes as one RmpAssetChanges object.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class LoadSceneAssetChangesResponse {
		public RmpAssetChanges LoadSceneAssetChanges { get; set; }
	}
}
