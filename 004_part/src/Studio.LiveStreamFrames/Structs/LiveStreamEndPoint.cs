using System.Net;

namespace Studio.LiveStreamFrames.Structs
{
    /// <summary>
    /// Where a stream goes, and in which format.
    /// </summary>
    public record LiveStreamEndPoint(IPAddress Address, int Port, LiveStreamingDataFormat DataFormat)
    {
        public IPEndPoint GetIPEndPoint() => new IPEndPoint(Address, Port);
    }
}
