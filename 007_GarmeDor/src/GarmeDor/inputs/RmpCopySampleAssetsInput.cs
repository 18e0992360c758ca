/*
 * Names the team, project and scene that sample assets are copied into.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCopySampleAssetsInput {
        public TeamId team_id { get; set; }
        public SceneId scene_id { get; set; }
        public ProjectId project_id { get; set; }
    }
}
