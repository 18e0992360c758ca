/*
 * Carries the listed asset groups as a List of RmpAssetGroup.
 */
using System.Collections.Generic;
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class ListAssetGroupsResponse {
		public List<RmpAssetGroup> ListAssetGroups { get; set; }
	}
}
