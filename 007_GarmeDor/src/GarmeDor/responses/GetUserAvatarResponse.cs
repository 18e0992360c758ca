/*
 * Carries one user avatar record in its single property.
 */
namespace GarmeDor.models.responses {
	internal class GetUserAvatarResponse {
		public RmpUserAvatar GetUserAvatar { get; set; }
	}
}
