using System;
using System.Net;
using System.Threading.Tasks;

namespace StudioRuntimes.Receivers
{
    /// <summary>Receives a Sony motion sensor set's datagrams on one loopback port; each sender is one device.</summary>
    public class SonyGolemReceiver : IDisposable
    {
        private readonly UdpListener _listener;

        public event EventHandler<IPEndPoint> onDatagramReceived;

        public int port => _listener.port;
        public int datagramsReceived { get; private set; }

        public SonyGolemReceiver()
        {
            _listener = new UdpListener((_, sender) =>
            {
                datagramsReceived++;
                onDatagramReceived?.Invoke(this, sender);
            });
        }

        public Task Start(int listenPort) => _listener.Start(listenPort);

        public void Dispose() => _listener.Dispose();
    }
}
