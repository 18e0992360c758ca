/*
 * Carries the team's textures as a List of RmpTexture.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListTeamTexturesResponse {
		public List<RmpTexture> ListTeamTextures { get; set; }
	}
}
