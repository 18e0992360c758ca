/*
 * Holds the scene returned for a scene copy, in CopyScene.
 */
namespace GarmeDor.models.responses {
	internal class CopySceneResponse {
		public RmpScene CopyScene { get; set; }
	}
}
