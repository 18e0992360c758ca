/*
 * Last-seen time of one user in one team. TimestampConverter turns last_seen into a long.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
    public class RmpTeamUsersLastSeen
    {
        [JsonProperty("team_id")]
        public TeamId team_id { get; set; }
        public UserId user_id { get; set; }
        
        [JsonConverter(typeof(TimestampConverter))]
        public long last_seen { get; set; }
    }
}
