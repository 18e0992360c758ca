/*
 * Binds a UdpClient to a loopback port and runs a thread-pool loop that hands each datagram's
 * bytes and sender to the handler. Stop disposes the socket, which ends the pending receive, and
 * then awaits the loop. Start stops any previous socket first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace StudioRuntimes.Receivers
{
    /// <summary>A UDP socket on a loopback port, handing each datagram to its handler until stopped.</summary>
    public class UdpListener : IDisposable
    {
        private readonly Action<byte[], IPEndPoint> _onDatagram;
        private UdpClient _client;
        private Task _loop = Task.CompletedTask;

        public int port { get; private set; }
        public bool isListening => _client != null;

        public UdpListener(Action<byte[], IPEndPoint> onDatagram)
        {
            _onDatagram = onDatagram;
        }

        public async Task Start(int listenPort)
        {
            await Stop().ConfigureAwait(false);
            _client = new UdpClient(new IPEndPoint(IPAddress.Loopback, listenPort));
            // The bound port is read back from the socket, so port 0 reports the port the system
            // chose.
            port = ((IPEndPoint)_client.Client.LocalEndPoint).Port;
            // The loop keeps its own reference, so it goes on using its socket even after _client
            // is cleared or replaced.
            UdpClient client = _client;
            _loop = Task.Run(() => Receive(client));
        }

        public async Task Stop()
        {
            UdpClient client = _client;
            // _client is cleared before disposal, so isListening turns false at once.
            _client = null;
            client?.Dispose();
            try
            {
                await _loop.ConfigureAwait(false); // Dispose waits on this from the main thread
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task Receive(UdpClient client)
        {
            while (true)
            {
                UdpReceiveResult result;
                try
                {
                    result = await client.ReceiveAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    // Disposing the socket makes the pending receive throw, and this return is how
                    // the loop ends; a socket error also ends it.
                    return;
                }
                _onDatagram(result.Buffer, result.RemoteEndPoint);
            }
        }

        public void Dispose() => Stop().Wait();
    }
}
