/*
 * Describes a new project under a team. It carries the project ID, name, event properties string,
 * creator, and creation and modification times stored as longs.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCreateProject {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public string name { get; set; }
        public string event_properties { get; set; }
        public long created_at { get; set; }
        public UserId created_by { get; set; }
        public long last_modified { get; set; }
    }
}
