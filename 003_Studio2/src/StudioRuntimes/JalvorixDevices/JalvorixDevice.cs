using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Models;
using EntityTypes;
using Stubs.DeviceService;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A device of the device service as the program sees it.</summary>
    public class JalvorixDevice : IJalvorixDevice
    {
        private readonly Func<string, IInputDevice> _findInputDevice;

        public SimulatedDevice device { get; }

        public JalvorixDevice(SimulatedDevice device, Func<string, IInputDevice> findInputDevice)
        {
            this.device = device;
            _findInputDevice = findInputDevice;
        }

        public string DeviceID => device.DeviceId;
        public string DisplayName => device.Name;
        public InputDevices InputDevice => device.Kind switch
        {
            SimulatedDeviceKind.Suit => InputDevices.SMART_SUIT_PRO,
            SimulatedDeviceKind.GloveLeft => InputDevices.SmartgloveLeft,
            SimulatedDeviceKind.GloveRight => InputDevices.SmartgloveRight,
            SimulatedDeviceKind.CoilPro => InputDevices.COIL_PRO,
            _ => InputDevices.MetaPeripheral_Face,
        };
        public InputDeviceTypes InputDeviceType => device.Kind switch
        {
            SimulatedDeviceKind.Suit => InputDeviceTypes.SUIT,
            SimulatedDeviceKind.GloveLeft => InputDeviceTypes.LEFT_HAND,
            SimulatedDeviceKind.GloveRight => InputDeviceTypes.RIGHT_HAND,
            SimulatedDeviceKind.CoilPro => InputDeviceTypes.COIL_PRO,
            _ => InputDeviceTypes.FACECAP,
        };
        public string HubCpuID => device.CpuId;
        public FirmwareVersion CurrentHubVersion => new FirmwareVersion(device.HubFirmware);
        public string HubSerialNumber => device.SerialNumber;
        public string HubProductionAssemblyNumber => device.AssemblyNumber;
        public bool HasSensors => device.SensorCount > 0;
        public FirmwareVersion CurrentSensorVersion => new FirmwareVersion(device.SensorFirmware);
        public bool HasError => ErrorType != DeviceError.NONE;
        /// <summary>Hub and sensors of a device with sensors run the same firmware release.</summary>
        public DeviceError ErrorType => HasSensors && (device.HubFirmware >> 8) != (device.SensorFirmware >> 8) ? DeviceError.HUB_SENSOR_VERSION_MISMATCH : DeviceError.NONE;
        public bool InitializedSuccessfully => !HasError;
        public bool HasInvalidSmartglovesPair => false;
        public string LogInfo => $"{InputDevice} {DeviceID} '{DisplayName}' hub {CurrentHubVersion} sensors {CurrentSensorVersion} usb={IsUSBConnected} wifi={IsWiFiConnected}";
        public IJalvorixDevice ParentDevice => null;
        public IReadOnlyList<IJalvorixDevice> ChildDevices => Array.Empty<IJalvorixDevice>();
        public bool IsUSBConnected => device.OverUsb;
        public bool IsWiFiConnected => device.OverWiFi;

        public IInputDevice GetInputDevice() => _findInputDevice(DeviceID);
        public InputDeviceTypes GetInputDeviceType() => InputDeviceType;

        public Task<bool> RenameDevice(string name) => Task.FromResult(device.Rename(name));

        public Task<bool> SetBoostModeEnabled(bool enabled) => Task.FromResult(device.SetBoostMode(enabled));

        public Task<bool> SetWifiSettings(string ssid, string password, bool secured, bool dhcp, string staticIp) =>
            Task.FromResult(device.SetWifi(ssid, password, secured, dhcp, staticIp));

        public override string ToString() => LogInfo;
    }
}
