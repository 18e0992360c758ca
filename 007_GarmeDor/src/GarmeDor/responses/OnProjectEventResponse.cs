/*
 * Its single OnProjectEvent property holds the received RmpProject.
 */
namespace GarmeDor.models.responses {
	internal class OnProjectEventResponse {
		public RmpProject OnProjectEvent { get; set; }
	}
}
