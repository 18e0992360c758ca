using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes.Receivers
{
    /// <summary>UDP recording trigger messages: when sending, a start or stop of recording is sent to the port on
    /// loopback; when receiving, such a message from elsewhere starts or stops recording.</summary>
    public class TriggerMessages : IDisposable
    {
        public const string START = "start";
        public const string STOP = "stop";

        private readonly UdpListener _listener;
        private bool _send;

        /// <summary>(true for start, false for stop, the take's name) of a received trigger.</summary>
        public event Action<bool, string> onTriggerReceived;

        public int port { get; private set; }

        public TriggerMessages()
        {
            _listener = new UdpListener((data, _) => OnDatagram(data));
        }

        public async Task Start(bool send, bool receive, int triggerPort)
        {
            await _listener.Stop().ConfigureAwait(false); // StudioRuntime waits on this from the main thread
            _send = send;
            port = triggerPort;
            if (receive)
                await _listener.Start(triggerPort).ConfigureAwait(false);
        }

        public Task Stop()
        {
            _send = false;
            return _listener.Stop();
        }

        public void SendRecording(bool start, string takeName)
        {
            if (!_send)
                return;
            byte[] message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { action = start ? START : STOP, name = takeName }));
            using var client = new UdpClient();
            client.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        private void OnDatagram(byte[] data)
        {
            JObject message;
            try
            {
                message = JObject.Parse(Encoding.UTF8.GetString(data));
            }
            catch (JsonReaderException)
            {
                return;
            }
            string action = (string)message["action"];
            if (action == START || action == STOP)
                onTriggerReceived?.Invoke(action == START, (string)message["name"]);
        }

        public void Dispose() => _listener.Dispose();
    }
}
