/*
 * Carries the listed sample scenes as a List of RmpScene.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListSampleScenesResponse {
		public List<RmpScene> ListSampleScenes { get; set; }
	}
}
