/*
 * Supplies VMCFrame with the actor to send; null means none.
 */
namespace Jalvorix.LiveStreamService
{
    public interface IVMCFrameOptions
    {
        VMCActorOptions GetActor();
    }
}
