/*
 * Devices registered to a user within a team, along with the device limit that applies to them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    [Serializable]
    public class RmpUserDevices
    {
        public UserId user_id { get; set; }
        [JsonProperty("team_id")]
        public TeamId team_id { get; set; }
        public int device_limit { get; set; }
        public List<RmpDevice> devices { get; set; }
    }
}
