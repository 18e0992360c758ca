/*
 * Its single DeleteTeamPreset property holds the returned RmpPreset.
 */
namespace GarmeDor.models.responses {
	internal class DeleteTeamPresetResponse {
		public RmpPreset DeleteTeamPreset { get; set; }
	}
}
