/*
 * One analytics event: its name, a properties string, distinct and client IDs, a long creation
 * time and an is_lpm flag.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.inputs {
    public class RmpMixpanelInput {
		public string event_name { get; set; }
		public string event_properties { get; set; }
		public string distinct_id { get; set; }
		public string client_id { get; set; }
		public long created_at { get; set; }
		public bool is_lpm { get; set; }
    }
}
