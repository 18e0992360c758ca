/*
 * Builds the device manager's Wi-Fi tab with its dropdown, status panel and device list, and
 * creates the Wi-Fi panel while the auto-connect feature flag is on. It then connects a simulated
 * suit that sees one network. The Wi-Fi manager listens on a free port, which is copied into the
 * sensor hub setting while the test runs. Connecting with the wrong password raises an error popup
 * and switches to advanced settings. Turning them off again and giving the right password joins
 * the network.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.UI.MessageBox;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The device manager's Wi-Fi tab with the settings' "FeatureFlags.DeviceWifiAutoConnect" on: a network name and password are enough.</summary>
    public class WifiAutoConnectTests : DevicesTestBase
    {
        /// <summary>
        /// Settings JSON for the auto-connect flag, in which % is replaced by true or false.
        /// </summary>
        const string Flag = "{\"FeatureFlags\":{\"DeviceWifiAutoConnect\":%}}";

        [Fact]
        public async Task Automatic_connect_joins_the_picked_network_with_its_password_and_a_wrong_password_turns_to_the_advanced_settings()
        {
            await Start();
            var options = View.Create<GenericDropdownManager>(m => Scene.Set(m, "prefabSource", Prefab<DropdownSelectionEntry>().gameObject));
            View.Create<GenericDropdownPanel>(p => Scene.Set(p, "genericDropdownManager", options));
            var status = View.Create<DeviceWifiConnectionStatusPanel>();
            // The flag is read when the panel is created, so it is turned on just before that. The
            // finally block turns it off even if creation throws, so later tests run with it off.
            SettingsManager.AddJson(Flag.Replace("%", "true")); // the panel reads it when made, as the scene loads
            DeviceManagerWifiPanel wifi;
            try
            {
                var networks = View.Create<GenericDropdownField>(f => (f.hookRequest = f.gameObject.AddComponent<FloatingPanelHookOnRequest>()).identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL);
                wifi = View.Create<DeviceManagerWifiPanel>(p => { Scene.Set(p, "_connectionStatus", status); Scene.Set(p, "_wifiNetworkDropdown", networks); });
            }
            finally { SettingsManager.AddJson(Flag.Replace("%", "false")); }
            View.Create<DeviceManagerFloatingPanel>(p => Scene.Set(p, "_panels", new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel> { [DevicePropertiesPanelView.Wifi] = wifi }));
            View.Create<DeviceManagerDevicesList>().OpenFloatingPanel();
            var devices = View.Create<ConnectedDevicesManager>(m => Scene.Set(m, "prefabSource", Prefab<ConnectedDevicesEntry>().gameObject));
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit");
            // The suit sees one network, Studio, whose password is password1. The attempt below
            // with password2 is therefore the wrong one.
            suit.NearbyNetworks.Add(("Studio", "password1", true, 80));
            var port = StudioRuntimeUnity.playerPrefs.studioSettingsOptions.sensorHubListenPort;
            var was = port.Value;
            // Port 0 lets the manager choose a free port. That port is written into the sensor hub
            // setting, and the old value is put back in finally.
            await Runtime.ReceiversManager.WifiManager.StartListening(0);
            try
            {
                port.Value = Runtime.ReceiversManager.WifiManager.listeningPort.Value;
                // One frame runs so that the device list shows the suit's single entry before it
                // is selected.
                UnityEngine.PlayerLoop.Tick();
                devices.GetComponentsInChildren<ConnectedDevicesEntry>().Single().RequestSelect();
                Assert.False(wifi.UseAdvancedSettings);
                wifi.ScanWifiNetworks();
                // Another frame runs so that the scan fills the dropdown with the one nearby
                // network.
                UnityEngine.PlayerLoop.Tick();
                options.GetComponentsInChildren<DropdownSelectionEntry>().Single().RequestSelect();
                wifi.SetWifiPassword("password2");
                // An invalid address, yet the connect button stays enabled, because automatic
                // connect does not ask for the receiver address.
                wifi.SetReceiverIp("300.1.2.3"); // the advanced settings' receiver address is not asked for
                Assert.True(wifi.IsConnectButtonInteractable);

                wifi.ConnectToWifiNetwork();
                var error = FloatingPanel.Get<ErrorPopupPanel>(FloatingPanelIdentity.MESSAGE_BOX);
                // The connect result arrives asynchronously, so the test polls until the popup
                // shows.
                Assert.True(await Until(() => error.IsVisible));
                Assert.Equal("Automatic Wi-Fi connect failed", error.ErrorTitle);
                // The failure turns advanced settings on and leaves the suit without a network.
                Assert.True(wifi.UseAdvancedSettings);
                Assert.Null(suit.Ssid);

                // Turned back off so that the next attempt is automatic again, this time with the
                // right password.
                wifi.ToggleUseAdvancedSettings();
                wifi.SetWifiPassword("password1");
                wifi.ConnectToWifiNetwork();
                Assert.True(await Until(() => suit.Ssid == "Studio"));
                Assert.Equal("Connected to the computer", status.StatusText);
                Assert.False(status.ShowCancelButton);
            }
            finally
            {
                Runtime.ReceiversManager.WifiManager.StopListening();
                port.Value = was;
            }
        }
    }
}
