/*
 * Incident notice for the status feed, with a title, a message and integer time fields. State and
 * severity are read and written as enum names through StringEnumConverter. operation holds the
 * sync action as an RmpOperation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarmeDorUtil.Extensions;

namespace GarmeDor.models
{
    public class RmpIncident : IStatusEvent
    {
        public string id { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public int time_start { get; set; }
        public int time_end { get; set; }
        public int created_at { get; set; }
        public int last_modified { get; set; }
        public RmpOperation operation { get; set; }
        /// <summary>
        /// Read and written as a name string rather than a number.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RmpIncidentState State { get; set; }
        [JsonProperty("severity")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RmpIncidentSeverity Severity { get; set; }
    }
}
