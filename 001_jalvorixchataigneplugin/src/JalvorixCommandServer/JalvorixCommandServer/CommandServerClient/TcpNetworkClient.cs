/*
 * Implements INetworkClient over one TcpClient with Nagle's algorithm off, so small writes go out
 * at once. Connect must run before any write or read, because it opens the socket and fetches the
 * NetworkStream that WriteAsync and ReadAsync both use.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.CommandServerClient
{
    public class TcpNetworkClient : INetworkClient
    {
        private readonly TcpClient _tcpClient = new TcpClient { NoDelay = true };
        private NetworkStream _stream;

        public void Connect(IPEndPoint endPoint)
        {
            _tcpClient.Connect(endPoint);
            _stream = _tcpClient.GetStream();
        }

        public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            _stream.WriteAsync(buffer, offset, count, cancellationToken);

        public ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken) =>
            _stream.ReadAsync(buffer, cancellationToken);

        public void Dispose()
        {
            // The stream is still null when Connect never ran, hence the null check before the
            // client is disposed.
            _stream?.Dispose();
            _tcpClient.Dispose();
        }
    }
}
