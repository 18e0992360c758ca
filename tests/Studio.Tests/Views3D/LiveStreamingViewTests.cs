/*
 * Checks the live streaming list of the scene's right panel. BeforeSceneOpens fills default player
 * prefs and creates the paywall and rating panels and an inactive holder for prefab objects. It
 * also creates the generic dropdown with its entry prefab, a connection entry whose format field
 * opens that dropdown, the connections popup, and the manager with a target row prefab whose hook
 * opens the popup. Row returns the manager's row for one target. One test edits a connection in
 * the Unity row's popup and reads the prefs file back; the other streams to a UDP receiver once
 * the plan allows it and inspects the frames.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.LiveStreamingView.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Jalvorix.Smartsuit.Studio;
using Newtonsoft.Json.Linq;
using Studio.LiveStreamFrames.Structs;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Tests.Support;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>The live streaming list of the scene's right panel, one row per target from the player prefs, with its connections popup.</summary>
    public class LiveStreamingViewTests : SceneTestBase
    {
        LiveStreamingManager manager;
        LiveStreamingTargetConnectionsPanel settings;
        GenericPaywallFloatingPanel paywall;
        GenericDropdownPanel dropdown;

        protected override void BeforeSceneOpens()
        {
            // Missing defaults are filled using the latest glove and coil firmware versions from
            // the device manager; the manager builds one row per target from these prefs.
            StudioRuntimeUnity.playerPrefs.SetMissingDefaultValues(Runtime.JalvorixDeviceManager.GetLatestSmartgloveFirmwareVersion(), Runtime.JalvorixDeviceManager.GetLatestCoilFirmwareVersion());
            paywall = View.Create<GenericPaywallFloatingPanel>();
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            var prefabs = new UnityEngine.GameObject("prefabs"); // kept inactive, as assets never run
            prefabs.SetActive(false);
            prefabs.transform.SetParent(Presenter.transform);
            dropdown = View.Create<GenericDropdownPanel>(p =>
            {
                p.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
                p.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
                var entries = p.GetComponentInChildren<GenericDropdownManager>(true);
                entries.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
                Scene.Set(entries, "prefabSource", View.Create<DropdownSelectionEntry>(e => e.transform.SetParent(prefabs.transform)).gameObject);
            });
            var connection = View.Create<LiveStreamingConnectionEntry>(e =>
            {
                e.transform.SetParent(prefabs.transform);
                var formats = Scene.Get<GenericDropdownField>(e, "dataFormatDropdownField");
                // This is the same hook setup as in ExportPanelTests, so each connection's data
                // format field opens the shared dropdown panel.
                formats.hookRequest = formats.gameObject.AddComponent<FloatingPanelHookOnRequest>();
                formats.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
            });
            settings = View.Create<LiveStreamingTargetConnectionsPanel>(p =>
                Scene.Set(Scene.Get<LiveStreamingConnectionsManager>(p, "liveStreamingConnectionsManager"), "prefabSource", connection.gameObject));
            var target = View.Create<LiveStreamingTargetEntry>(e =>
            {
                e.transform.SetParent(prefabs.transform);
                // Setting this identity on the row's panelHook routes the row's settings button to
                // the connections popup.
                Scene.Get<FloatingPanelHookOnRequest>(e, "panelHook").identity = FloatingPanelIdentity.LIVE_STREAM_POPUP_SETTINGS_PANEL;
            });
            manager = View.Create<LiveStreamingManager>(m => Scene.Set(m, "prefabSource", target.gameObject));
        }

        /// <summary>
        /// Single throws unless exactly one row of the manager has the target; rows without an item
        /// are skipped.
        /// </summary>
        LiveStreamingTargetEntry Row(LiveStreamingTarget target) => manager.GetComponentsInChildren<LiveStreamingTargetEntry>().Single(e => e.value?.target == target);

        [Fact]
        public async Task A_connection_added_in_a_targets_popup_is_kept_in_the_player_prefs_until_deleted()
        {
            await OpenScene();
            var unity = Row(LiveStreamingTarget.UNITY);
            // GrabControl opens the popup for the Unity row, which then names its plugin "Unity".
            Scene.Get<FloatingPanelHookOnRequest>(unity, "panelHook").GrabControl(); // the row's settings button
            Assert.Equal("Unity", settings.PluginName);
            settings.CreateConnectionEntry();
            UnityEngine.PlayerLoop.Tick();
            // The last entry with a value is the connection that CreateConnectionEntry has just
            // added.
            var row = settings.GetComponentsInChildren<LiveStreamingConnectionEntry>().Last(e => e.value != null);
            row.SetIp("127.0.0.2");
            row.SetPort("9000");
            row.ToggleIsIncluded();
            Scene.Get<GenericDropdownField>(row, "dataFormatDropdownField").RequestOpenDropdown();
            UnityEngine.PlayerLoop.Tick();
            var formats = dropdown.GetComponentsInChildren<DropdownSelectionEntry>().Where(e => e.value != null).ToArray();
            // Six data formats are offered in this order, and the first, "JSON v3 LZ4", starts
            // selected.
            Assert.Equal(new[] { "JSON v3 LZ4", "JSON v3", "VMC", "VRChat", "JSON v4 LZ4", "JSON v4" }, formats.Select(e => e.displayName));
            Assert.True(formats[0].isSelected);
            formats[2].RequestSelect();
            Assert.Equal("VMC", row.DataFormat);
            settings.CloseFloatingPanel();

            // The prefs are loaded from the file again, so the check sees what was written rather
            // than an in-memory copy.
            var saved = Studio2.Scripts.Managers.StudioPlayerPrefs.LoadFromFile(Logger).liveForwardItems.Single(i => i.target == LiveStreamingTarget.UNITY);
            Assert.Contains(saved.liveStreamingConnectionItems, c => c.ip == "127.0.0.2" && c.port == 9000 && c.isIncluded && c.dataFormat == LiveStreamingDataFormat.VMC);
            Assert.True(unity.EntryHasConnections);

            Scene.Get<FloatingPanelHookOnRequest>(unity, "panelHook").GrabControl();
            UnityEngine.PlayerLoop.Tick();
            // Reopening the popup and deleting the connection on port 9000 leaves the row
            // reporting no connections.
            settings.GetComponentsInChildren<LiveStreamingConnectionEntry>().Single(e => e.value?.port == 9000).DeleteConnectionEntry();
            Assert.False(unity.EntryHasConnections);

            var pairedOnly = manager.StreamOnlyPairedLiveInput;
            manager.ToggleStreamOnlyPairedLiveInput();
            // Toggling stream-only-paired writes the flipped value to the prefs file straight
            // away.
            Assert.Equal(!pairedOnly, Studio2.Scripts.Managers.StudioPlayerPrefs.LoadFromFile(Logger).LiveForwarderOptions.doStreamOnlyPairedLiveInput);
        }

        [Fact]
        public async Task Streaming_to_a_target_needs_the_plan_then_sends_frames_until_toggled_off_or_the_scene_closes()
        {
            await OpenScene();
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            receiver.Client.ReceiveTimeout = 3000;
            var unity = Row(LiveStreamingTarget.UNITY);
            var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
            // An included JSON v3 connection on the receiver's port is added directly to the row's
            // item, without going through the popup.
            unity.value.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("127.0.0.1", port, LiveStreamingDataFormat.JSON_V3) { isIncluded = true });

            // On the free plan the first toggle opens the paywall and does not start streaming.
            unity.ToggleStreamingStatus();
            Assert.True(paywall.IsVisible);
            Assert.False(unity.IsStreaming);

            // A starter plan with live streaming is put on the fake server, then reloaded, before
            // toggling again.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = JObject.Parse("{\"plan\":\"STARTER\",\"access_livestreaming\":true}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            unity.ToggleStreamingStatus();
            IPEndPoint from = null;
            // Streams reads one datagram, parses it as UTF-8 JSON and reports whether scene.actors
            // has an entry with the given name; it throws after the receive timeout if no frame
            // comes.
            bool Streams(string actor) => JObject.Parse(Encoding.UTF8.GetString(receiver.Receive(ref from)))["scene"]["actors"].Any(a => (string)a["name"] == actor);
            Assert.False(Streams("Cy"));
            Assert.Contains(unity.value, StudioUIManager.config.liveForwardItems);
            // While streaming, the row's item is in the config's forward list and the row lists
            // its included connection.
            Assert.Equal($"IP 127.0.0.1 Port {port}", unity.ActiveStreamingTargets);

            var cy = Entities.Pipeline.EntityFactory.CreateEntityWithActorProfile(); // the next frames follow the scene
            cy.Rename("Cy");
            ActiveScene.world.AddEntityAsRoot(cy);
            UnityEngine.PlayerLoop.Tick();
            // Up to 30 frames are read, so frames sent before the tick that added Cy cannot fail
            // the check.
            Assert.Contains(Enumerable.Range(0, 30), _ => Streams("Cy"));
            manager.ToggleStreamOnlyPairedLiveInput(); // Cy has no suit paired
            UnityEngine.PlayerLoop.Tick();
            // With only paired live input streamed, Cy has to disappear from a later frame, read
            // the same way.
            Assert.Contains(Enumerable.Range(0, 30), _ => !Streams("Cy"));
            unity.ToggleStreamingStatus();
            // Toggling off removes the item, leaving the forward list empty.
            Assert.Empty(StudioUIManager.config.liveForwardItems);

            // Streaming is started again and the scene is then unloaded, which is expected to stop
            // it.
            unity.ToggleStreamingStatus();
            Runtime.UnloadScene(ActiveScene.sceneId);
            ActiveScene = null;
            Assert.False(unity.IsStreaming);
        }
    }
}
