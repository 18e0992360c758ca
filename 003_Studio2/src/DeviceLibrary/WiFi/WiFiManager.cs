/*
 * Passes on the device service's Wi-Fi devices and their connection events, exposes the service's
 * motion engine, and starts or stops the service listening on a sensor hub port. Instances come
 * only from CreateAsync, which uses the shared service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvorix.Configuration;
using Stubs.DeviceService;

namespace DeviceLibrary.WiFi
{
    /// <summary>The devices the device service sees over Wi-Fi, and its sensor hub port.</summary>
    public class WiFiManager
    {
        private readonly DeviceService _service;

        public event Action<SimulatedDevice> onDeviceConnected;
        public event Action<SimulatedDevice> onDeviceDisconnected;

        public MotionEngineListener MotionEngineListener { get; }
        public int? listeningPort => _service.SensorHubPort;
        public IEnumerable<SimulatedDevice> Devices => _service.Devices.Where(d => d.OverWiFi);

        private WiFiManager(DeviceService service)
        {
            _service = service;
            MotionEngineListener = new MotionEngineListener(service);
            // Unlike in the USB manager, these handlers filter only by connection type, so events
            // pass on whether or not StartListening was called.
            _service.DeviceConnected += d => { if (d.OverWiFi) onDeviceConnected?.Invoke(d); };
            _service.DeviceDisconnected += d => { if (d.OverWiFi) onDeviceDisconnected?.Invoke(d); };
        }

        /// <summary>Reaches the device service of this computer.</summary>
        public static Task<WiFiManager> CreateAsync(ISettings settings, string streamingAssetsPath, string logPath, bool verbose)
        {
            // The log folder is created before the manager exists, and the task is already
            // complete when it is returned.
            System.IO.Directory.CreateDirectory(logPath);
            return Task.FromResult(new WiFiManager(DeviceService.Instance));
        }

        /// <summary>Listens for devices on the sensor hub port.</summary>
        public Task StartListening(int port)
        {
            _service.ListenOnSensorHub(port);
            return Task.CompletedTask;
        }

        public void StopListening() => _service.StopListening();
    }
}
