/*
 * Carries a thumbnail image as a base64 string for a scene or project. The two flags mark which of
 * the two it applies to.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpProjectSceneThumbnailInput {
        public SceneId scene_id { get; set; }
        public ProjectId project_id { get; set; }
        public TeamId team_id { get; set; }
        public string base64_string { get; set; }
        public bool is_scene_thumb { get; set; }
        public bool is_project_thumb { get; set; }
	}
}
