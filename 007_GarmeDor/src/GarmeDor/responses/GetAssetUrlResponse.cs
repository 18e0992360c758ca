/*
 * Carries the GetAssetUrl result as a plain string, not an object.
 */
namespace GarmeDor.models.responses {
	internal class GetAssetUrlResponse {
		public string GetAssetUrl { get; set; }
	}
}
