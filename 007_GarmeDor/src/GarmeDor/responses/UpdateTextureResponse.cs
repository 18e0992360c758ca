/*
 * Its single UpdateTexture property holds the returned RmpTexture.
 */
namespace GarmeDor.models.responses {
	internal class UpdateTextureResponse {
		public RmpTexture UpdateTexture { get; set; }
	}
}
