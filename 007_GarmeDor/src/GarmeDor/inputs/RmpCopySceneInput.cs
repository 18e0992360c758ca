/*
 * Names a source scene by team, project and scene ID. The copy lands in the target team and
 * project, with a new name and a creating user.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCopySceneInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public TeamId target_team_id { get; set; }
        public ProjectId target_project_id { get; set; }
        public string target_scene_name { get; set; }
        public UserId target_scene_created_by { get; set; }
    }
}
