// Stand-in for the Jalvorix device service: the driver process that finds devices on USB and on the Wi-Fi sensor
// hub port, reports the motion engine's version and takes the glove filter setting. Devices are connected and
// disconnected by whoever runs it (the example or a test); the sensor hub port is a UDP socket on loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.DeviceService
{
    public sealed class DeviceService
    {
        public const string VERSION = "2.4.1.0";

        private readonly object _lock = new object();
        private readonly List<SimulatedDevice> _devices = new List<SimulatedDevice>();
        private UdpClient _sensorHub;

        public static DeviceService Instance { get; } = new DeviceService();

        public event Action<SimulatedDevice> DeviceConnected;
        public event Action<SimulatedDevice> DeviceDisconnected;

        /// <summary>"version (Git Sha: sha)", the sha being the first 8 hex digits of the version's SHA-1.</summary>
        public string DriverVersion => $"{VERSION} (Git Sha: {Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(VERSION))).Substring(0, 8).ToLowerInvariant()})";

        public bool GlovesFilterEnabled { get; set; }

        /// <summary>Whether the driver runs; stopping it drops its devices and ends a debug recording.</summary>
        public bool IsDriverRunning { get; private set; } = true;

        /// <summary>The file the driver's debug recording goes to while one runs, else null.</summary>
        public string RecordingFilename { get; private set; }
        public int? SensorHubPort { get; private set; }

        public IReadOnlyList<SimulatedDevice> Devices
        {
            get
            {
                lock (_lock)
                    return _devices.ToList();
            }
        }

        public void Connect(SimulatedDevice device)
        {
            lock (_lock)
            {
                if (_devices.Any(d => d.DeviceId == device.DeviceId))
                    return;
                _devices.Add(device);
            }
            DeviceConnected?.Invoke(device);
        }

        public void Disconnect(string deviceId)
        {
            SimulatedDevice device;
            lock (_lock)
            {
                device = _devices.FirstOrDefault(d => d.DeviceId == deviceId);
                if (device == null)
                    return;
                _devices.Remove(device);
            }
            DeviceDisconnected?.Invoke(device);
        }

        /// <summary>The coil residual a glove's live data carries: only while a Coil Pro is on (its field reaches the glove), else null.</summary>
        public float? GloveCoilResidual(SimulatedDevice glove) =>
            glove.Kind is SimulatedDeviceKind.GloveLeft or SimulatedDeviceKind.GloveRight && Devices.Any(d => d.Kind == SimulatedDeviceKind.CoilPro)
                ? glove.CoilResidual : null;

        public void StartDriver() => IsDriverRunning = true;

        public void StopDriver()
        {
            IsDriverRunning = false;
            RecordingFilename = null;
            foreach (var device in Devices)
                Disconnect(device.DeviceId);
        }

        public void SetRecordingEnabled(bool enabled)
        {
            RecordingFilename = !enabled || !IsDriverRunning ? null : RecordingFilename ?? $"driver_recording_{DateTime.Now:yyyyMMdd_HHmmss}.bin";
        }

        /// <summary>Opens the sensor hub's UDP port on loopback (again on a new port).</summary>
        public void ListenOnSensorHub(int port)
        {
            lock (_lock)
            {
                _sensorHub?.Dispose();
                _sensorHub = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                SensorHubPort = ((IPEndPoint)_sensorHub.Client.LocalEndPoint).Port;
            }
        }

        public void StopListening()
        {
            lock (_lock)
            {
                _sensorHub?.Dispose();
                _sensorHub = null;
                SensorHubPort = null;
            }
        }
    }
}
