/*
 * Carries the listed assets as a List of RmpAsset.
 */
using System.Collections.Generic;
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class ListAssetsResponse {
		public List<RmpAsset> ListAssets { get; set; }
	}
}
