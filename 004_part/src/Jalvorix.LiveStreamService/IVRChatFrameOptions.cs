/*
 * Supplies a VRChatActorOptions actor, in the same shape as IVMCFrameOptions.
 */
namespace Jalvorix.LiveStreamService
{
    public interface IVRChatFrameOptions
    {
        VRChatActorOptions GetActor();
    }
}
