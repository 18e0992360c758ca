/*
 * Describes an update to an existing project: its name, event properties string, deletion flag and
 * last-modified time.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpProjectInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public string name { get; set;}
        public string event_properties { get; set; }
        public bool is_deleted { get; set; }
        public long last_modified { get; set; }
    }
}
