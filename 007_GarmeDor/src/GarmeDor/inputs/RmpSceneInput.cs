/*
 * Describes an update to a scene. Unlike the other scene inputs it has no team_id, so it is keyed
 * by project and scene alone.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpSceneInput {
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public string name { get; set; }
        public string event_properties { get; set; }
        public bool is_deleted { get; set; }
        public long last_modified { get; set; }
    }
}
