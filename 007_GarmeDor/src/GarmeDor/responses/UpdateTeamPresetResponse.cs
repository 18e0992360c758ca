/*
 * Its single UpdateTeamPreset property holds the returned RmpPreset.
 */
namespace GarmeDor.models.responses {
	internal class UpdateTeamPresetResponse {
		public RmpPreset UpdateTeamPreset { get; set; }
	}
}
