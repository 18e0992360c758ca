// Stand-in for the hardware behind the Jalvorix device service: a Smartsuit Pro, a Smartglove, a Coil Pro, the phone
// app or a Sony motion sensor set (Golem), as the service sees it. It answers the calls Studio makes (rename, Wi-Fi settings, firmware, boost mode, ring
// LED, pairing) as the device would: it checks the input, keeps the new state and reports the change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.DeviceService
{
    public enum SimulatedDeviceKind
    {
        Suit,
        GloveLeft,
        GloveRight,
        CoilPro,
        PhoneApp,
        Golem,
    }

    public class SimulatedDevice
    {
        public const int MAX_NAME_LENGTH = 20;

        public event Action<SimulatedDevice> Changed;

        public string DeviceId { get; }
        public SimulatedDeviceKind Kind { get; }
        public string Name { get; private set; }
        public string SerialNumber { get; }
        public string CpuId { get; }
        public string AssemblyNumber { get; }
        public uint HubFirmware { get; private set; }
        public uint SensorFirmware { get; private set; }
        public int SensorCount { get; }
        public bool OverUsb { get; set; }
        public bool OverWiFi { get; set; }
        public bool BoostMode { get; private set; }
        public string Ssid { get; private set; }
        public bool Dhcp { get; private set; } = true;
        public string StaticIp { get; private set; }
        public (byte r, byte g, byte b) RingLed { get; private set; }
        public string PairedUserId { get; private set; }
        public string CommandApiKey { get; private set; }
        public string AppVersion { get; set; } = "1.0.0";
        /// <summary>The Wi-Fi networks in the device's range (a null password is an open network), set by whoever runs it.</summary>
        public List<(string Ssid, string Password, bool Band5GHz, int SignalPercent)> NearbyNetworks { get; } = new();
        /// <summary>Each sensor's status bits (magnetometer off 1, EMF saturated 2, gyro 4, accelerometer 8) as it last sent them.</summary>
        public byte[] SensorStatusFlags { get; }
        public bool SensorsInBootloader { get; private set; }
        /// <summary>A glove's residual of its last location solve against a Coil Pro's field (0 best, 1 the worst usable), set by whoever runs it.</summary>
        public float CoilResidual { get; set; }

        public SimulatedDevice(SimulatedDeviceKind kind, string deviceId, string name, uint hubFirmware, uint sensorFirmware)
        {
            Kind = kind;
            DeviceId = deviceId;
            Name = name;
            HubFirmware = hubFirmware;
            SensorFirmware = sensorFirmware;
            SerialNumber = "SN" + Math.Abs(deviceId.GetHashCode() % 1000000).ToString("D6");
            CpuId = deviceId.ToUpperInvariant();
            AssemblyNumber = kind + "-A1";
            SensorCount = kind switch { SimulatedDeviceKind.Suit => 19, SimulatedDeviceKind.GloveLeft or SimulatedDeviceKind.GloveRight => 7, _ => 0 };
            SensorStatusFlags = new byte[SensorCount];
        }

        /// <summary>A name is 1 to 20 printable ASCII characters.</summary>
        public bool Rename(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length > MAX_NAME_LENGTH || name.Any(c => c < 32 || c > 126))
                return false;
            Name = name;
            Changed?.Invoke(this);
            return true;
        }

        /// <summary>Joins a network: an SSID of 1 to 32 bytes, a WPA password of 8 to 63 characters (none for an open
        /// network), and for a static address a valid IPv4 address; the network must be in range and take the password.</summary>
        public bool SetWifi(string ssid, string password, bool secured, bool dhcp, string staticIp)
        {
            if (string.IsNullOrEmpty(ssid) || ssid.Length > 32)
                return false;
            if (!NearbyNetworks.Any(n => n.Ssid == ssid && (n.Password == null ? !secured : secured && n.Password == password)))
                return false;
            if (secured && (password == null || password.Length < 8 || password.Length > 63))
                return false;
            if (!dhcp && !System.Net.IPAddress.TryParse(staticIp ?? "", out _))
                return false;
            Ssid = ssid;
            Dhcp = dhcp;
            StaticIp = dhcp ? null : staticIp;
            OverWiFi = true;
            Changed?.Invoke(this);
            return true;
        }

        /// <summary>Flashes firmware; only over USB, and never a phone app.</summary>
        public bool UpdateFirmware(uint hubFirmware, uint sensorFirmware)
        {
            if (!OverUsb || Kind == SimulatedDeviceKind.PhoneApp)
                return false;
            HubFirmware = hubFirmware;
            SensorFirmware = sensorFirmware;
            SensorsInBootloader = false;
            Changed?.Invoke(this);
            return true;
        }

        /// <summary>Restarts the sensors into their bootloader, ready to be flashed; only over USB, on a device with sensors.</summary>
        public bool SetSensorsToBoot()
        {
            if (!OverUsb || SensorCount == 0)
                return false;
            SensorsInBootloader = true;
            Changed?.Invoke(this);
            return true;
        }

        /// <summary>Boost mode (a higher Wi-Fi send rate) exists on suits and gloves.</summary>
        public bool SetBoostMode(bool enabled)
        {
            if (Kind == SimulatedDeviceKind.CoilPro || Kind == SimulatedDeviceKind.PhoneApp)
                return false;
            BoostMode = enabled;
            Changed?.Invoke(this);
            return true;
        }

        public void SetRingLed(byte r, byte g, byte b) => RingLed = (r, g, b);

        /// <summary>The phone app pairs with a Studio that gives it a Command API key, unless another user has it paired.</summary>
        public bool Pair(string commandApiKey, string userId)
        {
            if (Kind != SimulatedDeviceKind.PhoneApp || string.IsNullOrEmpty(commandApiKey) || (PairedUserId != null && PairedUserId != userId))
                return false;
            CommandApiKey = commandApiKey;
            PairedUserId = userId;
            Changed?.Invoke(this);
            return true;
        }

        public void Unpair()
        {
            CommandApiKey = null;
            PairedUserId = null;
            Changed?.Invoke(this);
        }
    }
}
