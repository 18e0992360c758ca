/*
 * Receives each encoded frame's bytes from LiveStreamService for delivery.
 */
namespace Jalvorix.LiveStreamService
{
    public interface ILiveStreamEndpoint
    {
        void Send(byte[] bytes);
    }
}
