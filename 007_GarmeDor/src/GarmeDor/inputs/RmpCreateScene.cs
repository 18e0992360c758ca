/*
 * Describes a new scene by its team, project and scene IDs, each paired with a source ID. This
 * lets the scene record the team, project and scene it was derived from, next to its name, event
 * properties, timestamps and creator.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCreateScene {
        public TeamId team_id { get; set; }
        public TeamId source_team_id { get; set; }
        public ProjectId project_id { get; set; }
        public ProjectId source_project_id { get; set; }
        public SceneId scene_id { get; set; }
        public SceneId source_scene_id { get; set; }
        public string name { get; set; }
        public string event_properties { get; set; }
        public long last_modified { get; set; }
        public long created_at { get; set; }
        public UserId created_by { get; set; }
    }
}
