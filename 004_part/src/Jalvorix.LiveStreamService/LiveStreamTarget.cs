/*
 * Pairs a frame encoder with the endpoint its bytes go to; both are required and fixed after
 * construction.
 */
using System;

namespace Jalvorix.LiveStreamService
{
    public class LiveStreamTarget
    {
        public ILiveStreamEndpoint Endpoint { get; }
        public ILiveStreamFrame Frame { get; }

        public LiveStreamTarget(ILiveStreamEndpoint endpoint, ILiveStreamFrame frame)
        {
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            Frame = frame ?? throw new ArgumentNullException(nameof(frame));
        }
    }
}
