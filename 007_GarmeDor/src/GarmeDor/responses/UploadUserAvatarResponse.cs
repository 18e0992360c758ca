/*
 * Its single UploadUserAvatar property holds the returned RmpUserAvatar.
 */
namespace GarmeDor.models.responses
{
    internal class UploadUserAvatarResponse
    {
        public RmpUserAvatar UploadUserAvatar { get; set; }
    }
}
