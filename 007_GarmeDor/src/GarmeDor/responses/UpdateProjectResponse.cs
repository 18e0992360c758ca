/*
 * Its single UpdateProject property holds the returned RmpProject.
 */
namespace GarmeDor.models.responses {
	internal class UpdateProjectResponse {
		public RmpProject UpdateProject { get; set; }
	}
}
