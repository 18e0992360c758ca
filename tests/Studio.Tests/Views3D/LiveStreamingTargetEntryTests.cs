/*
 * Checks that a Command API target entry follows live stream commands raised on a scene. Enabling
 * should send data to its included connection, and disabling should stop it. A UDP receiver on a
 * loopback port is the included connection; a second connection is not included.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Entities.Pipeline;
using EntityTypes.CommandApiTypes;
using GarmeDor.models;
using Serilog;
using Studio.LiveStreamFrames.Structs;
using Studio.Tests.Support;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class LiveStreamingTargetEntryTests : UnityScene
    {
        [Fact]
        public void The_Command_API_starts_streaming_to_the_included_connection_and_stops_it()
        {
            Create<StudioUIManager>(m => Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            // Port 0 lets the system pick a free port, which is read back from LocalEndPoint. The
            // 3000 ms timeout makes Receive throw instead of hanging when nothing is sent.
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            receiver.Client.ReceiveTimeout = 3000;
            var item = new LiveStreamingItem { target = LiveStreamingTarget.COMMAND_API };
            item.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("127.0.0.1", ((IPEndPoint)receiver.Client.LocalEndPoint).Port) { isIncluded = true });
            item.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("127.0.0.1", 9));
            var scene = new StudioScene(Log.Logger, null, new RmpScene { name = "Scene" }, EntityFactory.LoadNewtonWorld(true), null);
            var entry = Create<LiveStreamingTargetEntry>(e => e.InitializeData(item));
            // The entry is initialised with the scene before any command is raised on it.
            entry.Initialize(Log.Logger, true, scene, new StudioMixPanelTrackingManagerDummy());

            scene.RaiseLiveStreamCommand(new CommandAPILiveStreamInput { Enabled = true });
            IPEndPoint from = null;
            // Receive blocks until a datagram arrives, so a non-empty payload shows that streaming
            // started.
            Assert.NotEmpty(receiver.Receive(ref from));
            Assert.True(entry.IsStreaming);

            scene.RaiseLiveStreamCommand(new CommandAPILiveStreamInput { Enabled = false });
            Assert.False(entry.IsStreaming);
            // Once the entry has stopped, asking the streamer to stop the same target again is
            // expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => scene.GetStudioLiveStreamer().StopLiveStreamingTo(LiveStreamingTarget.COMMAND_API));
        }
    }
}
