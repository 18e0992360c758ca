/*
 * Its single DeleteScene property holds the returned RmpScene.
 */
namespace GarmeDor.models.responses {
	internal class DeleteSceneResponse {
		public RmpScene DeleteScene { get; set; }
	}
}
