/*
 * Tests the device manager built the way the Studio scene holds it: the devices list, the
 * connected devices entries, and the tabbed manager with its info, wifi, firmware and diagnostics
 * tabs. OpenDevicesList starts the runtime, drops hub and sensor firmware files into its firmware
 * folder and builds every view, keeping them in fields; Open then connects a simulated suit, ticks
 * the player loop so its entry exists, and selects it. Each test then drives a tab through its
 * public methods and checks the simulated suit, notifications and files. Recording state and the
 * wifi listener are restored in finally blocks so later tests start clean.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Assets.Studio2.Scripts.UI;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Utilities;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The device manager as the Studio scene holds it: the devices list, the tabbed panel and its tabs, over the runtime's devices.</summary>
    public class DeviceManagerViewTests : DevicesTestBase
    {
        /// <summary>
        /// Views built by OpenDevicesList and shared by the helpers and each test.
        /// </summary>
        DeviceManagerFloatingPanel manager;
        DeviceManagerDevicesList list;
        ConnectedDevicesManager devices;
        DeviceManagerWifiPanel wifi;
        DeviceManagerFirmwarePanel firmware;
        DeviceManagerDiagnosticsPanel diagnostics;
        DeviceManagerInfoPanel info;
        WifiStatus status;
        GenericDropdownManager options;
        /// <summary>
        /// The error popup is found through the floating panel registry by its message box
        /// identity.
        /// </summary>
        ErrorPopupPanel Error => FloatingPanel.Get<ErrorPopupPanel>(FloatingPanelIdentity.MESSAGE_BOX);
        /// <summary>
        /// Holds the wifi tab's connection status panel so the wifi test can read its status text.
        /// </summary>
        sealed class WifiStatus { public DeviceWifiConnectionStatusPanel panel; }

        async Task OpenDevicesList()
        {
            await Start();
            File.WriteAllBytes(Path.Combine(Runtime.ReceiversManager.USBManager.firmwareFolder, "Suit_hub_1.2.3.0.bin"), new byte[1]);
            File.WriteAllBytes(Path.Combine(Runtime.ReceiversManager.USBManager.firmwareFolder, "Suit_sensor_1.2.3.0.bin"), new byte[1]);
            // The dropdown manager needs an entry prefab so scanned networks appear as selectable
            // options.
            options = View.Create<GenericDropdownManager>(m => Scene.Set(m, "prefabSource", Prefab<DropdownSelectionEntry>().gameObject));
            View.Create<GenericDropdownPanel>(p => Scene.Set(p, "genericDropdownManager", options));
            status = new WifiStatus { panel = View.Create<DeviceWifiConnectionStatusPanel>() };
            info = View.Create<DeviceManagerInfoPanel>();
            wifi = View.Create<DeviceManagerWifiPanel>(p => { Scene.Set(p, "_connectionStatus", status.panel); Scene.Set(p, "_wifiNetworkDropdown", Dropdown()); });
            firmware = View.Create<DeviceManagerFirmwarePanel>();
            diagnostics = View.Create<DeviceManagerDiagnosticsPanel>(p =>
            {
                Scene.Set(p, "smartsuitDiagnosticsEntry", View.Create<SmartsuitDiagnosticsEntry>());
                // Each glove diagnostics slot gets its own entry.
                foreach (var glove in new[] { "smartgloveDiagnosticsEntry", "suitGloveReadyLeftDiagnosticsEntry", "suitGloveReadyRightDiagnosticsEntry" })
                    Scene.Set(p, glove, View.Create<SmartgloveDiagnosticsEntry>());
            });
            // Every tab is registered under its view key; SetDevicePanel switches between them.
            var panels = new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel>
            {
                [DevicePropertiesPanelView.Info] = info, [DevicePropertiesPanelView.Wifi] = wifi,
                [DevicePropertiesPanelView.Firmware] = firmware, [DevicePropertiesPanelView.Diagnostics] = diagnostics,
            };
            manager = View.Create<DeviceManagerFloatingPanel>(p => Scene.Set(p, "_panels", panels));
            list = View.Create<DeviceManagerDevicesList>();
            devices = View.Create<ConnectedDevicesManager>(m => Scene.Set(m, "prefabSource", Prefab<ConnectedDevicesEntry>().gameObject));
            // The devices list is opened so its entries can be selected.
            list.OpenFloatingPanel();
        }

        GenericDropdownField Dropdown() => View.Create<GenericDropdownField>(f =>
        {
            // The hook has to carry the generic dropdown panel's identity for the network dropdown
            // to open that panel.
            f.hookRequest = f.gameObject.AddComponent<FloatingPanelHookOnRequest>();
            f.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
        });

        /// <summary>
        /// Connects a suit, over USB unless told otherwise, and selects its entry so the manager
        /// opens on it.
        /// </summary>
        async Task<SimulatedDevice> Open(bool usb = true)
        {
            await OpenDevicesList();
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit", usb);
            UnityEngine.PlayerLoop.Tick();
            Entry(suit).RequestSelect();
            return suit;
        }

        /// <summary>
        /// Finds an entry by device ID; Single throws if there is none or more than one.
        /// </summary>
        ConnectedDevicesEntry Entry(SimulatedDevice d) => devices.GetComponentsInChildren<ConnectedDevicesEntry>().Single(e => e.value.DeviceID == d.DeviceId);

        [Fact]
        public async Task Clicking_a_usb_suit_in_the_devices_list_opens_the_device_manager_on_its_wifi_tab()
        {
            await OpenDevicesList();
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit");
            UnityEngine.PlayerLoop.Tick();
            Assert.True(devices.HasDevices);
            Assert.True(Entry(suit).IsUSBConnected);

            Entry(suit).RequestSelect();
            Assert.True(manager.IsVisible);
            Assert.False(list.IsVisible);
            Assert.Equal("Suit", manager.SelectedDeviceName);
            Assert.True(manager.IsWifiPanelActive);

            // Disconnecting the suit closes the manager and empties the list.
            DeviceService.Instance.Disconnect(suit.DeviceId);
            UnityEngine.PlayerLoop.Tick();
            Assert.False(manager.IsVisible);
            Assert.False(devices.HasDevices);
        }

        [Fact]
        public async Task The_info_tab_renames_the_device_and_toggles_boost_mode_but_not_while_recording_or_with_a_too_long_name()
        {
            var suit = await Open();
            manager.SetDevicePanel(DevicePropertiesPanelView.Info);
            Assert.True(info.CanDeviceNameBeChanged);

            info.SetDeviceLongName("Ada's suit");
            info.ToggleBoostMode();
            Assert.Equal("Ada's suit", manager.SelectedDeviceName);
            Assert.True(info.IsBoostModeEnabled);

            // The too-long name is rejected, so the suit keeps the name it had.
            info.SetDeviceLongName("A name far too long for the hub");
            Assert.Equal("Ada's suit", suit.Name);
            // Recording is switched on only around the toggle and off again in finally; boost
            // stays on because toggling is refused while recording.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            try { info.ToggleBoostMode(); }
            finally { StudioUIManager.uiContextManager.SetIsRecording(false); }
            Assert.True(suit.BoostMode);
        }

        [Fact]
        public async Task The_wifi_tab_scans_and_joins_the_chosen_network_and_flags_a_mistyped_address()
        {
            var suit = await Open();
            suit.NearbyNetworks.Add(("Studio", "password1", true, 80));
            // A free port is picked so the listener does not clash with ports already in use.
            int port = FreePort();
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.sensorHubListenPort.Value = port;
            await Runtime.ReceiversManager.WifiManager.StartListening(port);
            try
            {
                // Resetting reads the port just stored in settings into the wifi tab.
                wifi.ResetReceiverPortToSettingsValue();
                wifi.ScanWifiNetworks();
                UnityEngine.PlayerLoop.Tick();
                Assert.True(FloatingPanel.Get<GenericDropdownPanel>(FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL).IsVisible);
                // Only one network is nearby, so the dropdown holds a single option.
                var option = options.GetComponentsInChildren<DropdownSelectionEntry>().Single();
                Assert.Equal("Studio", option.value.ObjectId);
                option.RequestSelect();
                wifi.SetWifiPassword("password1");
                // 300 is outside the 0 to 255 range of an IPv4 part, so the address is flagged.
                wifi.SetReceiverIp("300.1.2.3");
                Assert.Equal("300.1.2.3 is not a valid IP address", wifi.ConnectButtonTooltipText);
                wifi.SetReceiverIp("127.0.0.2");
                Assert.Null(wifi.ConnectButtonTooltipText);

                wifi.ConnectToWifiNetwork();
                // The join runs asynchronously; the wait ends when the suit reports the new SSID.
                Assert.True(await Until(() => suit.Ssid == "Studio"));
                Assert.Equal("Connected to the computer", status.panel.StatusText);
            }
            finally { Runtime.ReceiversManager.WifiManager.StopListening(); }
        }

        [Fact]
        public async Task A_network_on_both_bands_can_be_chosen_and_typing_the_address_it_has_clears_a_mistyped_one()
        {
            var suit = await Open();
            // The same network is listed twice with different band flags and signal strengths;
            // choosing the first must still select it by name.
            suit.NearbyNetworks.AddRange(new[] { ("Studio", "password1", true, 80), ("Studio", "password1", false, 60) });
            wifi.ScanWifiNetworks();
            UnityEngine.PlayerLoop.Tick();
            options.GetComponentsInChildren<DropdownSelectionEntry>().First().RequestSelect();
            Assert.Equal("Studio", wifi.SelectedWifiNetwork);
            wifi.SetWifiPassword("password1");
            wifi.SetReceiverPort("14041");
            // The address the tab proposes is kept so it can be typed back after the mistyped one.
            var address = wifi.SelectedReceiverIP;
            wifi.SetReceiverIp("300.1.2.3");
            wifi.SetReceiverIp(address);
            Assert.Null(wifi.ConnectButtonTooltipText);
        }

        [Fact]
        public async Task Sensors_set_to_boot_reopen_the_device_on_the_firmware_tab_and_a_reinstall_clears_the_error()
        {
            var suit = await Open();
            manager.SetDevicePanel(DevicePropertiesPanelView.Firmware);
            firmware.SetSensorsToBoot();
            manager.CloseFloatingPanel();
            // Reopening for the same device finds its sensors in boot, so the manager opens on the
            // firmware tab.
            manager.SetDeviceAndOpen(Runtime.JalvorixDeviceManager.Devices.Single(d => d.DeviceID == suit.DeviceId));
            UnityEngine.PlayerLoop.Tick();
            Assert.True(manager.IsFirmwarePanelActive);
            Assert.Equal("Re-install firmware", firmware.FirmwareInstallButtonText);
            // Browsed captures the link opened by the release notes button.
            Assert.Contains(HelpArticles.FIRMWARE_RELEASE_NOTES_SMARTSUIT.GetUrl(), Browsed(firmware.OpenLatestReleaseNotes));

            // Reinstalling runs asynchronously, hence the wait for the sensors to leave the
            // bootloader.
            firmware.ReinstallFirmware();
            Assert.True(await Until(() => !suit.SensorsInBootloader));
            Assert.Equal("Sensors up-to-date", firmware.SensorFirmwareStatusText);
        }

        [Fact]
        public async Task A_suit_on_wifi_only_cannot_take_firmware_and_the_update_shows_why()
        {
            await Open(usb: false);
            Assert.False(firmware.IsUpdateFirmwareButtonSelectable);
            // Asking for the upgrade anyway opens the error popup explaining why.
            firmware.UpgradeFirmware();
            UnityEngine.PlayerLoop.Tick();
            Assert.True(Error.IsVisible);
        }

        [Fact]
        public async Task Troubleshooting_shows_the_error_with_its_article_and_writes_a_usb_log_file_but_not_in_bootloader_mode()
        {
            var suit = await Open();
            diagnostics.GenerateUSBLogFile();
            Assert.True(await Until(() => !diagnostics.IsGeneratingUSBLogFile));
            // One log file named by the device ID is written into the USB log folder.
            Assert.Single(Directory.GetFiles(Runtime.ReceiversManager.USBManager.usbLogPath, suit.DeviceId + "_*.log"));
            Assert.Contains(NotificationSystem.notifications, n => n.Message == "Device log file generated");
            diagnostics.OpenLogFileFolder();
            Assert.True(Directory.Exists(diagnostics.LogFileFolderPath));

            // Sets the sensors to boot from the firmware tab; the tick lets the diagnostics tab
            // show the error.
            firmware.SetSensorsToBoot();
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal("Device in bootloader mode", diagnostics.ErrorInfoTitle);
            Assert.Contains(HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE.GetUrl(), Browsed(diagnostics.ErrorInfoButtonClick));
            // In bootloader mode the log button is disabled and its text says why.
            Assert.False(diagnostics.IsGenerateUSBLogFileButtonInteractable);
            Assert.Equal("Not available in bootloader mode", diagnostics.GenerateUSBLogFileButtonText);
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free UDP port, which is read back
        /// and released.
        /// </summary>
        static int FreePort()
        {
            var l = new System.Net.Sockets.UdpClient(0);
            int port = ((System.Net.IPEndPoint)l.Client.LocalEndPoint).Port;
            l.Dispose();
            return port;
        }
    }
}
