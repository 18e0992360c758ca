/*
 * Carries the newly created project in its single property.
 */
namespace GarmeDor.models.responses {
	internal class CreateProjectResponse {
		public RmpProject CreateProject { get; set; }
	}
}
