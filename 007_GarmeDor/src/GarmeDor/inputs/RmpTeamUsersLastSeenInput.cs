/*
 * Records a user's last-seen event for a team, with its properties as a string.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpTeamUsersLastSeenInput {
        public TeamId team_id { get; set; }
        public UserId user_id { get; set; }
        public string event_properties { get; set; }
    }
}
