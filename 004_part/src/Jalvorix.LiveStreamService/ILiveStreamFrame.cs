namespace Jalvorix.LiveStreamService
{
    /// <summary>
    /// Encodes the current state as one frame of its data format.
    /// </summary>
    public interface ILiveStreamFrame
    {
        byte[] CreateFrame(long timestampMs);
    }
}
