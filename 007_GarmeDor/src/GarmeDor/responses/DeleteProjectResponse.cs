/*
 * Its single DeleteProject property holds the returned RmpProject.
 */
namespace GarmeDor.models.responses {
	internal class DeleteProjectResponse {
		public RmpProject DeleteProject { get; set; }
	}
}
