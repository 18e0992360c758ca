/*
 * Describes a team or user preset, with its type, data string, timestamps, creator and deletion
 * flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpPresetInput {
        public string preset_id { get; set; }
        public TeamId team_id { get; set; }
        /// <summary>
        /// UserId is written under the JSON name "user_id", matching the snake_case used by the
        /// other members.
        /// </summary>
        [JsonProperty("user_id")]
        public UserId UserId { get; set; }
        public string name { get; set; }
        /// <summary>
        /// StringEnumConverter writes PresetType as its enum member name under "preset_type" rather
        /// than as a number. Renaming an enum member therefore changes the text that is sent.
        /// </summary>
        [JsonProperty("preset_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RmpPresetType PresetType { get; set; }
        public string preset_data { get; set; }
        [JsonProperty("last_modified")]
        public long last_modified { get; set; }
        [JsonProperty("created_at")]
        public long created_at { get; set; }
        public UserId created_by { get; set; }
        public bool is_deleted { get; set; }
    }
}
