/*
 * Abstracts a byte-stream connection: connect synchronously to an endpoint, then write and read
 * asynchronously with cancellation, and dispose to release it.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.CommandServerClient
{
    public interface INetworkClient : IDisposable
    {
        void Connect(IPEndPoint endPoint);
        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
        ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken);
    }
}
