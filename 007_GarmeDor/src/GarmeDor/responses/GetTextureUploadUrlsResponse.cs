/*
 * Carries a list of RmpTextureUrl records for texture uploads.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class GetTextureUploadUrlsResponse {
		public List<RmpTextureUrl> GetTextureUploadUrls { get; set; }
	}
}
