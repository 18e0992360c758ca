/*
 * Carries the listed scenes as a List of RmpScene.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListScenesResponse {
		public List<RmpScene> ListScenes { get; set; }
	}
}
