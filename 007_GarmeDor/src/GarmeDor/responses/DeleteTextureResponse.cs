/*
 * Its single DeleteTexture property holds the returned RmpTexture.
 */
namespace GarmeDor.models.responses {
	internal class DeleteTextureResponse {
		public RmpTexture DeleteTexture { get; set; }
	}
}
