/*
 * Carries the created texture, an RmpTexture, under the V2 name.
 */
namespace GarmeDor.models.responses {
	internal class CreateTextureV2Response {
		public RmpTexture CreateTextureV2 { get; set; }
	}
}
