/*
 * Carries one RmpTeamUsersLastSeen record in its CreateTeamUsersLastSeen property.
 */
namespace GarmeDor.models.responses {
	internal class CreateTeamUsersLastSeenResponse {
		public RmpTeamUsersLastSeen CreateTeamUsersLastSeen { get; set; }
	}
}
