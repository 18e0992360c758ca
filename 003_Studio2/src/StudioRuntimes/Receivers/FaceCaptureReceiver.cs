/*
 * Wraps a UdpListener. It parses each datagram as UTF-8 JSON and raises onFrameReceived, with a
 * count, for frames that carry a device_id.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes.Receivers
{
    /// <summary>Receives the phone app's face capture frames (JSON datagrams naming the device) on a loopback port.</summary>
    public class FaceCaptureReceiver
    {
        private readonly UdpListener _listener;

        public event EventHandler<JObject> onFrameReceived;

        public int framesReceived { get; private set; }
        public bool isListening => _listener.isListening;
        public int port => _listener.port;

        public FaceCaptureReceiver()
        {
            _listener = new UdpListener((data, _) => OnDatagram(data));
        }

        public Task StartListening(int listenPort) => _listener.Start(listenPort);

        public Task Abort() => _listener.Stop();

        private void OnDatagram(byte[] data)
        {
            JObject frame;
            try
            {
                frame = JObject.Parse(Encoding.UTF8.GetString(data));
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // A datagram that does not parse as a JSON object is dropped without being
                // counted.
                return;
            }
            // Frames without a device_id are ignored.
            if (frame["device_id"] == null)
                return;
            framesReceived++;
            // Handlers run on the listener's thread-pool receive loop, not on the thread that
            // started listening.
            onFrameReceived?.Invoke(this, frame);
        }
    }
}
