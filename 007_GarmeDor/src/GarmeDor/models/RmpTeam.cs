using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTeam
    {
        [JsonProperty("team_id")]
        public TeamId team_id { get; set; }

        /// <summary>
        /// Should be the email address of the current user if team is type PERSONAL
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Must be one of PERSONAL, SERVICE, ENTERPRISE
        /// </summary>
        public string type { get; set; }
        public string description { get; set; }
        public DateTime created_at { get; set; }
        /// <summary>
        /// Non-nullable, so an absent value reads as DateTime.MinValue. Check deleted for state.
        /// </summary>
        public DateTime deleted_at { get; set; }
        public bool deleted { get; set; }
        public UserId created_by { get; set; }
        public List<UserId> users { get; set; }

        /// <summary>
		/// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        public List<UserId> rmp_members { get; set; }
        /// <summary>
        /// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        public List<UserId> rmp_billing_admins { get; set; }
        /// <summary>
        /// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        public List<UserId> rmp_owners { get; set; }
        /// <summary>
        /// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        public List<UserId> rmp_creators { get; set; }
        /// <summary>
        /// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        public List<UserId> rmp_viewers { get; set; }
        
        /// <summary>
        /// Counts creators, owners and billing admins. Members and viewers are excluded, and null
        /// lists count 0. For example, 2 creators, 1 owner and no admins give 3.
        /// </summary>
        public int PaidMembersCount => (rmp_creators?.Count ?? 0) + (rmp_owners?.Count ?? 0) + (rmp_billing_admins?.Count ?? 0);

        [JsonProperty("is_last_selected")]
        public bool IsLastSelected { get; set; }

        /// <summary>
		/// Only present after deserialising GetAllTeamsWithUsersWithLicenseResponse
        /// </summary>
        [JsonProperty("license")]
        public RmpTeamLicense TeamLicense { get; set; }
    }
}
