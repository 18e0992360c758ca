/*
 * Carries one team avatar record in its single property.
 */
namespace GarmeDor.models.responses {
	internal class GetTeamAvatarResponse {
		public RmpTeamAvatar GetTeamAvatar { get; set; }
	}
}
