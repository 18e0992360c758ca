/*
 * Carries last-seen records for the team's users as a list.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListTeamUsersLastSeenResponse {
		public List<RmpTeamUsersLastSeen> ListTeamUsersLastSeen { get; set; }
	}
}
