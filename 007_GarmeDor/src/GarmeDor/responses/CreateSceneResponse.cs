/*
 * Carries the newly created scene in its single property.
 */
namespace GarmeDor.models.responses {
	internal class CreateSceneResponse {
		public RmpScene CreateScene { get; set; }
	}
}
