/*
 * Carries the request token info returned by CreateRequestToken.
 */
namespace GarmeDor.models.responses {
	internal class CreateRequestTokenResponse {
		public RmpRequestTokenInfo CreateRequestToken { get; set; }
	}
}
