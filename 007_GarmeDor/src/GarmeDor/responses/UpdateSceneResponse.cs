/*
 * Its single UpdateScene property holds the returned RmpScene.
 */
namespace GarmeDor.models.responses {
	internal class UpdateSceneResponse {
		public RmpScene UpdateScene { get; set; }
	}
}
