/*
 * Carries updated request token info under the OnTokenChange property.
 */
namespace GarmeDor.models.responses {
	internal class OnTokenChangeResponse {
		public RmpRequestTokenInfo OnTokenChange { get; set; }
	}
}
