/*
 * Carries a scene's textures as a List of RmpTexture.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListSceneTexturesResponse {
		public List<RmpTexture> ListSceneTextures { get; set; }
	}
}
