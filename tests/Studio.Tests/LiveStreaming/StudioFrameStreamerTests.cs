/*
 * Streams an actor from a loaded Newton world over UDP to two loopback sockets, one receiving the
 * LZ4-compressed JSON v3 format and one receiving the VMC format. It checks the frame contents,
 * the send rate and that stopping works. The timing check measures only the gaps between frames,
 * after the first one has arrived. Stopping the same target a second time is expected to throw.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Entities.Persistence;
using Entities.Pipeline;
using K4os.Compression.LZ4;
using Newtonsoft.Json.Linq;
using Serilog;
using Studio.LiveStreamFrames;
using Studio.LiveStreamFrames.Structs;
using Xunit;

namespace Studio.Tests.LiveStreaming
{
    public class StudioFrameStreamerTests
    {
        [Fact]
        public void An_actor_streams_to_loopback_in_the_chosen_formats_at_the_set_rate()
        {
            World world = EntityFactory.LoadNewtonWorld(true);
            // Binding to port 0 lets the operating system pick a free port, which is then read
            // back from LocalEndPoint for the stream endpoints.
            using var json = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var vmc = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With a 3000 ms timeout, Receive throws a SocketException instead of blocking forever
            // if nothing is sent.
            json.Client.ReceiveTimeout = vmc.Client.ReceiveTimeout = 3000;
            var streamer = new StudioFrameStreamer(world, Log.Logger);
            streamer.SetLiveStreamStreamFramerate(20f);
            streamer.StartLiveStreamingTo(LiveStreamingTarget.UNREAL_ENGINE_5, new[]
            {
                new LiveStreamEndPoint(IPAddress.Loopback, ((IPEndPoint)json.Client.LocalEndPoint).Port, LiveStreamingDataFormat.JSON_V3_LZ4),
                new LiveStreamEndPoint(IPAddress.Loopback, ((IPEndPoint)vmc.Client.LocalEndPoint).Port, LiveStreamingDataFormat.VMC),
            });
            try
            {
                IPEndPoint from = null;
                // The clock starts only after the first packet arrives, so startup delay is not
                // counted toward the rate.
                var first = json.Receive(ref from);
                var clock = Stopwatch.StartNew();
                for (var i = 0; i < 5; i++) json.Receive(ref from);
                clock.Stop();
                // JSON packets are LZ4-pickled, so they are unpickled before being decoded as
                // UTF-8 JSON.
                var frame = JObject.Parse(Encoding.UTF8.GetString(LZ4Pickler.Unpickle(first)));
                // VMC packets are OSC messages, which is why the ASCII text starts with "#bundle"
                // and contains the bone address and bone name.
                var osc = Encoding.ASCII.GetString(vmc.Receive(ref from));

                Assert.Equal(3, (int)frame["version"]);
                Assert.Equal(20f, (float)frame["fps"]);
                var actor = (JObject)frame["scene"]["actors"].Single();
                Assert.Equal(world.RootEntities[0].name, (string)actor["name"]);
                Assert.NotNull(actor["body"]["hips"]["rotation"]["w"]);
                Assert.InRange(clock.ElapsedMilliseconds, 150, 900);
                Assert.StartsWith("#bundle", osc);
                Assert.Contains("/VMC/Ext/Bone/Pos", osc);
                Assert.Contains("Hips", osc);
            }
            finally
            {
                // Stopping in finally ends the stream even when an assertion fails, before the
                // sockets are disposed.
                streamer.StopLiveStreamingTo(LiveStreamingTarget.UNREAL_ENGINE_5);
            }
            // The target was already stopped above, so a second stop is expected to throw an
            // ArgumentException.
            Assert.Throws<System.ArgumentException>(() => streamer.StopLiveStreamingTo(LiveStreamingTarget.UNREAL_ENGINE_5));
        }
    }
}
