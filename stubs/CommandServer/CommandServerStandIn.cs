// Stand-in for the command server that 001's CommandServerClient talks to (the RCSP protocol: an 8-byte header
// [0xDC, version 1, header size 8, payload type, uint32 LE length] then UTF-8 JSON). The real server is not
// in the first commit. This one listens on loopback only and answers from each command's arguments:
//   Echo                       OK, with Data = the arguments
//   Subscribe / DeviceSubscribe OK, and the connection receives the publishers' topics (of that device) from then on
//   Publish                    OK, and {Publisher, Topic, EventData} goes unchanged as an event (type 4) to each
//                              subscriber of the topic, or of the topic for the device named by EventData.DeviceId
//   anything else              an error reply (type 3) with Code "UnknownCommand"
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs.CommandServer
{
    public sealed class CommandServerStandIn : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ConcurrentDictionary<Connection, byte> _connections = new ConcurrentDictionary<Connection, byte>();

        public IPEndPoint EndPoint => (IPEndPoint)_listener.LocalEndpoint;

        public CommandServerStandIn()
        {
            _listener.Start();
            _ = AcceptLoop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var connection = new Connection(client);
                _connections[connection] = 0;
                _ = Serve(connection);
            }
        }

        private async Task Serve(Connection connection)
        {
            try
            {
                var header = new byte[8];
                while (true)
                {
                    await connection.Stream.ReadExactlyAsync(header);
                    var payload = new byte[BitConverter.ToUInt32(header, 4)];
                    await connection.Stream.ReadExactlyAsync(payload);
                    if (header[0] != 0xDC || header[3] != 1) return;
                    await Answer(connection, JObject.Parse(Encoding.UTF8.GetString(payload)));
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException) { }
            finally
            {
                _connections.TryRemove(connection, out _);
                connection.Client.Dispose();
            }
        }

        private async Task Answer(Connection connection, JObject command)
        {
            var reply = new JObject { ["TrackId"] = command["TrackId"], ["Status"] = "OK" };
            var arguments = command["Arguments"] as JObject ?? new JObject();
            switch ((string)command["Command"])
            {
                case "Echo":
                    reply["Data"] = arguments;
                    break;
                case "Subscribe":
                case "DeviceSubscribe":
                    foreach (var publisher in arguments["Publishers"] ?? new JArray())
                    foreach (var topic in publisher["Topics"])
                        connection.Topics[arguments["DeviceId"] == null ? $"{publisher["Publisher"]}:{topic}" : $"{publisher["Publisher"]}:{topic}:{arguments["DeviceId"]}"] = 0;
                    break;
                case "Publish":
                    var topicKey = $"{arguments["Publisher"]}:{arguments["Topic"]}";
                    var evt = new JObject { ["Publisher"] = arguments["Publisher"], ["Topic"] = arguments["Topic"], ["EventData"] = arguments["EventData"] ?? new JObject() };
                    var deviceKey = $"{topicKey}:{(evt["EventData"] as JObject)?["DeviceId"]}";
                    foreach (var subscriber in _connections.Keys.Where(c => c.Topics.ContainsKey(topicKey) || c.Topics.ContainsKey(deviceKey)).ToList())
                        await subscriber.Send(4, evt);
                    break;
                default:
                    reply["Status"] = "Error";
                    reply["Error"] = new JObject { ["Code"] = "UnknownCommand", ["Message"] = $"Unknown command '{command["Command"]}'" };
                    await connection.Send(3, reply);
                    return;
            }
            await connection.Send(2, reply);
        }

        public void Dispose()
        {
            _listener.Stop();
            foreach (var connection in _connections.Keys) connection.Client.Dispose();
        }

        private sealed class Connection
        {
            private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
            public TcpClient Client { get; }
            public NetworkStream Stream { get; }
            public ConcurrentDictionary<string, byte> Topics { get; } = new ConcurrentDictionary<string, byte>();

            public Connection(TcpClient client)
            {
                Client = client;
                Stream = client.GetStream();
            }

            public async Task Send(byte payloadType, JObject json)
            {
                var body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
                var frame = new byte[8 + body.Length];
                frame[0] = 0xDC; frame[1] = 1; frame[2] = 8; frame[3] = payloadType;
                BitConverter.GetBytes((uint)body.Length).CopyTo(frame, 4);
                body.CopyTo(frame, 8);
                await _writeLock.WaitAsync();
                try { await Stream.WriteAsync(frame); }
                finally { _writeLock.Release(); }
            }
        }
    }
}
