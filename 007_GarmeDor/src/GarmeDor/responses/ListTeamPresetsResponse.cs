/*
 * Carries the team's presets as a List of RmpPreset.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListTeamPresetsResponse {
		public List<RmpPreset> ListTeamPresets { get; set; }
	}
}
