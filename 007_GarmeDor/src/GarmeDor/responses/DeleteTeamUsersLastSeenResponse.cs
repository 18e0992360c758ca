/*
 * Its single DeleteTeamUsersLastSeen property holds the returned RmpTeamUsersLastSeen.
 */
namespace GarmeDor.models.responses {
	internal class DeleteTeamUsersLastSeenResponse {
		public RmpTeamUsersLastSeen DeleteTeamUsersLastSeen { get; set; }
	}
}
