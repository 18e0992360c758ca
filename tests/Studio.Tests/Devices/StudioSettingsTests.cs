/*
 * Opens the settings panel on its API tab with default values. It then calls the runtime
 * component's private subscribe method by reflection, so that its listeners react to setting
 * changes as they do in the running program. One test changes the scale, countdown, command port,
 * key and port list, checks that the saved settings and the runtime's ports follow, and then
 * resets everything. The other test checks that bad or taken ports are refused with a notification
 * and that the UDP trigger toggle stays off. Dispose unsubscribes, destroys the runtime object and
 * clears the static logger.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommandView;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Entities.Persistence.Notifications;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The Studio settings panel over the player prefs' settings, with the runtime's listeners following them as StudioRuntimeUnity subscribes them.</summary>
    public class StudioSettingsTests : DevicesTestBase
    {
        StudioSettingsFloatingPanelView view;
        GameObject unity;
        /// <summary>
        /// The runtime's private static logger is swapped for the test logger while a test runs. It
        /// is cleared in Dispose because a static field outlives the test.
        /// </summary>
        static readonly FieldInfo Log = typeof(StudioRuntimeUnity).GetField("s_logger", BindingFlags.NonPublic | BindingFlags.Static);

        async Task OpenSettings()
        {
            await Start();
            StudioRuntimeUnity.studioSettingsOptions.InitializeDefaultValues();
            view = View.Create<StudioSettingsFloatingPanelView>();
            view.OpenPanelOnTab(StudioSettingsTabs.API);
            unity = new GameObject("runtime");
            // The object is inactive, so in Unity the added component does not run its own
            // startup; its listeners come only from the reflected subscribe call below.
            unity.SetActive(false);
            Log.SetValue(null, Logger);
            Listeners("SubscribeToStudioSettingsOptions");
        }

        /// <summary>
        /// Invokes a private instance method by name on the object's runtime component. The
        /// component is added on first use, so subscribe and unsubscribe act on the same instance.
        /// </summary>
        void Listeners(string subscription) => typeof(StudioRuntimeUnity).GetMethod(subscription, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(unity.GetComponent<StudioRuntimeUnity>() ?? unity.AddComponent<StudioRuntimeUnity>(), null);

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port. The listener is stopped
        /// straight away so that the number can be handed to the settings.
        /// </summary>
        static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public async Task Scale_countdowns_ports_and_key_are_saved_and_the_command_api_and_golem_receivers_restart_on_them()
        {
            await OpenSettings();
            Assert.True(view.IsAPITabActive);
            view.IncreaseScale();
            view.SetCalibrationCountdownValue(12);
            int port = FreePort();
            view.SetCommandListeningPortViewValue(port.ToString());
            view.SetCommandApiKey("studio-key");
            view.GetComponentInChildren<SonyGolemPortsManager>().AddPort();

            // One increase takes the scale from 100 to 105. A countdown set to 12 reads back as
            // 10, so the view caps it at 10.
            Assert.Equal("105", view.UIScaleText);
            Assert.Equal("10", view.CalibrationCountdownText);
            Assert.Equal(port.ToString(), view.CommandListeningPort);
            // The runtime's command API port matching the new value shows that the subscribed
            // listener acted on the change.
            Assert.Equal(port, Runtime.commandApiPort);
            Assert.Equal("studio-key", StudioRuntimeUnity.playerPrefs.studioSettingsOptions.commandApiKey.Value);
            // Both lists are sorted before comparing, so only the set of ports has to match, not
            // their order.
            Assert.Equal(StudioRuntimeUnity.studioSettingsOptions.sonyGolemListenPorts.OrderBy(p => p), Runtime.sonyGolemPorts.OrderBy(p => p));
            // A single added port gives a count of 2, so the list starts with one port.
            Assert.Equal(2, view.GetComponentInChildren<SonyGolemPortsManager>().Ports.Count);
            Assert.True(view.AreSettingsChanged);

            view.ResetAllSettingsToDefault();
            Assert.False(view.AreSettingsChanged);
            Assert.Equal("100", view.UIScaleText);
        }

        [Fact]
        public async Task A_port_out_of_range_or_in_use_is_refused_and_udp_triggers_stay_off_on_the_free_plan()
        {
            await OpenSettings();
            string sensorHub = view.SensorhubListenPort;
            // 70000 is above the highest TCP port, 65535, so it is refused as out of range. The
            // sensor hub's own port is refused as already in use.
            view.SetCommandListeningPortViewValue("70000");
            view.SetCommandListeningPortViewValue(sensorHub);
            Assert.Contains(NotificationSystem.notifications, n => n.Message.Contains("70000") && n.Message.Contains("not in valid range"));
            Assert.Contains(NotificationSystem.notifications, n => n.Message == $"Port <b>{sensorHub}</b> is already in use");
            // The refused value is not taken, so the command port still differs from the hub's.
            Assert.NotEqual(sensorHub, view.CommandListeningPort);

            // On this plan toggling does not turn UDP triggers on, and both the access flag and
            // the enabled flag stay false.
            view.ToggleSendUDPTriggerMessagesValue();
            Assert.False(view.AccessUDPTriggerMessages);
            Assert.False(view.IsSendUDPTriggerMessagesEnabled);
        }

        public override void Dispose()
        {
            // Null when OpenSettings never ran, in which case there is no subscription to undo.
            if (unity != null)
            {
                Listeners("UnsubscribeFromStudioSettingsOptions");
                Object.DestroyImmediate(unity);
            }
            Log.SetValue(null, null);
            base.Dispose();
        }
    }
}
