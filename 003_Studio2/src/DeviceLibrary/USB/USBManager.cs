/*
 * Passes on the device service's USB devices and connection events only while listening, and
 * flashes a device with the newest firmware files found in a folder. Listening is just a flag:
 * starting and stopping only switch which devices and events pass through, and the service itself
 * keeps running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalvorix.Configuration;
using Serilog;
using Stubs.DeviceService;

namespace DeviceLibrary.USB
{
    /// <summary>The devices the device service sees over USB; firmware is flashed through it.</summary>
    public class USBManager
    {
        private readonly ILogger _logger;
        private readonly DeviceService _service = DeviceService.Instance;
        private readonly string _firmwareFolder;

        public event Action<SimulatedDevice> onDeviceConnected;
        public event Action<SimulatedDevice> onDeviceDisconnected;

        public bool isListening { get; private set; }
        public string firmwareFolder => _firmwareFolder;
        public string usbLogPath { get; }
        public IEnumerable<SimulatedDevice> Devices => isListening ? _service.Devices.Where(d => d.OverUsb) : Enumerable.Empty<SimulatedDevice>();

        public USBManager(ILogger logger, ISettings settings, string usbLogPath, string firmwareFolder)
        {
            _logger = logger;
            _firmwareFolder = firmwareFolder;
            this.usbLogPath = usbLogPath;
            Directory.CreateDirectory(usbLogPath);
            // These handlers are attached once for the manager's life and check the flag at each
            // event, so events that come while not listening are dropped, not queued.
            _service.DeviceConnected += d => { if (isListening && d.OverUsb) onDeviceConnected?.Invoke(d); };
            _service.DeviceDisconnected += d => { if (isListening && d.OverUsb) onDeviceDisconnected?.Invoke(d); };
        }

        public Task StartListening()
        {
            isListening = true;
            return Task.CompletedTask;
        }

        public void StopListening() => isListening = false;

        /// <summary>Flashes the newest firmware of the firmware folder for the device's kind.</summary>
        public bool UpdateFirmware(SimulatedDevice device)
        {
            // Firmware kinds are the device kind plus a "_hub" or "_sensor" suffix, matching the
            // names FirmwareFile parses.
            FirmwareFile hub = FirmwareFile.Latest(_firmwareFolder, device.Kind + "_hub");
            FirmwareFile sensor = FirmwareFile.Latest(_firmwareFolder, device.Kind + "_sensor");
            if (hub == null)
            {
                _logger.Warning("No firmware for {Kind} in {Folder}", device.Kind, _firmwareFolder);
                return false;
            }
            // Only a hub file is required. Without a sensor file, the device keeps its current
            // sensor firmware version.
            return device.UpdateFirmware(hub.version.Value, sensor?.version.Value ?? device.SensorFirmware);
        }
    }
}
