/*
 * Its single OnSceneEvent property holds the received RmpScene.
 */
namespace GarmeDor.models.responses {
	internal class OnSceneEventResponse {
		public RmpScene OnSceneEvent { get; set; }
	}
}
