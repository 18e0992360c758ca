/*
 * Carries the team's assets as a List of RmpAsset.
 */
using System.Collections.Generic;
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class ListTeamAssetsResponse {
		public List<RmpAsset> ListTeamAssets { get; set; }
	}
}
