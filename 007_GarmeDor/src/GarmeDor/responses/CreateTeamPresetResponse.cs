/*
 * Carries the created team preset as one RmpPreset object.
 */
namespace GarmeDor.models.responses {
	internal class CreateTeamPresetResponse {
		public RmpPreset CreateTeamPreset { get; set; }
	}
}
