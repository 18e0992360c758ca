/*
 * Drives a JalvorixDevice directly, with no UI, over a simulated suit and a USB manager that reads
 * firmware files from a new temporary folder. UsbSuit prepares that folder with hub and sensor
 * files and gives the suit one nearby network, so firmware updates and wifi joins can be checked.
 * One test covers the bootloader error and its clearing by reinstalling firmware, and the other a
 * refused wifi password and the rule that flashing needs USB.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using DeviceLibrary;
using DeviceLibrary.Models;
using DeviceLibrary.USB;
using Jalvorix.Configuration;
using Serilog;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>
    /// Joins the xUnit Settings collection so it does not run in parallel with other tests that use
    /// the shared settings.
    /// </summary>
    [Collection("Settings")]
    public class DeviceManagerTests
    {
        private static JalvorixDevice UsbSuit(out string folder)
        {
            // A random folder name keeps each call's firmware and USB log files apart.
            folder = Path.Combine(Path.GetTempPath(), "studio-fw-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Suit_hub_1.3.0.0.bin"), new byte[1]);
            File.WriteAllBytes(Path.Combine(folder, "Suit_sensor_1.3.0.0.bin"), new byte[1]);
            var usb = new USBManager(new LoggerConfiguration().CreateLogger(), SettingsManager.Current, Path.Combine(folder, "usb"), folder);
            var suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-fw", "Suit", 0x01020000, 0x01020000) { OverUsb = true };
            // The suit's one nearby network accepts only password1, so any other password fails to
            // join.
            suit.NearbyNetworks.Add(("Studio", "password1", true, 80));
            return new JalvorixDevice(suit, _ => null, usb);
        }

        [Fact]
        public async Task Sensors_set_to_boot_show_the_bootloader_guide_until_the_firmware_is_reinstalled()
        {
            var device = UsbSuit(out _);
            Assert.True(device.HasNewFirmware);

            await device.SetSensorsToBoot();
            // The error info is built from the device's error type, giving the title and help
            // article the UI would show.
            var error = new DeviceErrorInfo(device.ErrorType);
            Assert.Equal("Device in bootloader mode", error.ErrorTitle);
            Assert.Equal(HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE, error.HelpArticle);

            var result = await device.UpdateFirmware(true, null, null, CancellationToken.None);
            Assert.True(result.HubFirmwareUpdated && result.SensorFirmwareUpdated);
            // The reinstall clears the bootloader error along with updating both firmwares.
            Assert.Equal(DeviceError.NONE, device.ErrorType);
            Assert.Equal("1.3.0.0", device.CurrentHubVersion.ToString());
            Assert.False(device.HasNewFirmware);
        }

        [Fact]
        public async Task A_device_over_wifi_only_cannot_be_flashed_and_a_wrong_password_keeps_it_off_the_network()
        {
            var device = UsbSuit(out _);
            var config = new NetworkConfiguration { SSID = "Studio", Password = "wrong-pass", SecurityType = SecurityType.WPA2, DhcpMode = DhcpMode.AUTO };
            var result = await device.ConnectToWifiNetwork(config, null, CancellationToken.None);
            Assert.False(result.ConnectedToNetwork);

            // Turning off USB leaves the suit on wifi only, which is what blocks the upgrade.
            device.device.OverUsb = false;
            Assert.False(device.CanUpgradeFirmware);
            Assert.Equal("Connect the device via USB to update its firmware", device.CannotUpgradeFirmwareReason);
        }
    }
}
