/*
 * Tracks the device service's phone-app devices by DeviceId while listening, wrapping each in a
 * RemoteAppDevice. Connect and disconnect events are raised outside the lock. Service events
 * arrive from construction but are ignored until StartListening, which also adds devices already
 * connected. Pairing points an app at the Command API port on the loopback address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Remote;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;

namespace StudioRuntimes.Managers
{
    /// <summary>The phone apps the device service sees, paired with Studio (for the Command API) on request.</summary>
    public class RemoteApiDeviceManager : IRemoteApiDeviceManager
    {
        private readonly DeviceService _service;
        private readonly Dictionary<string, RemoteAppDevice> _devices = new Dictionary<string, RemoteAppDevice>();
        /// <summary>
        /// Every read and write of _devices takes this lock.
        /// </summary>
        private readonly object _lock = new object();
        private bool _listening;

        public event EventHandler<DeviceConnectionUpdateArgs> onDeviceConnected;
        public event EventHandler<DeviceConnectionUpdateArgs> onDeviceDisconnected;

        /// <summary>The port Studio's Command API is on, which paired apps send their commands to.</summary>
        public int commandApiPort { get; set; }

        public RemoteApiDeviceManager(DeviceService service)
        {
            _service = service;
            _service.DeviceConnected += Connected;
            _service.DeviceDisconnected += Disconnected;
        }

        public void StartListening()
        {
            _listening = true;
            foreach (SimulatedDevice device in _service.Devices)
                Connected(device);
        }

        public void StopListening()
        {
            _listening = false;
            // Clears without calling RaiseDisconnect or raising onDeviceDisconnected for the
            // dropped apps.
            lock (_lock)
                _devices.Clear();
        }

        public ICollection<IJalvorixGenericDevice> GetDevices()
        {
            // Returns a copy, so callers can iterate while devices come and go.
            lock (_lock)
                return _devices.Values.Cast<IJalvorixGenericDevice>().ToList();
        }

        public bool HasDetectedDevices()
        {
            lock (_lock)
                return _devices.Count > 0;
        }

        public Task PairDevice(IJalvorixGenericDevice targetDevice, string commandApiKey, string userId)
        {
            // An unset commandApiPort is 0 and is copied as is.
            targetDevice.jalvorixDeviceCommunicationPort = commandApiPort;
            return targetDevice.StartPairRequest(System.Net.IPAddress.Loopback.ToString(), commandApiKey, userId);
        }

        private void Connected(SimulatedDevice device)
        {
            if (!_listening || device.Kind != SimulatedDeviceKind.PhoneApp)
                return;
            // Built outside the lock. For a duplicate DeviceId it is discarded and the first entry
            // kept, with no event raised.
            var app = new RemoteAppDevice(device);
            lock (_lock)
            {
                if (_devices.ContainsKey(device.DeviceId))
                    return;
                _devices[device.DeviceId] = app;
            }
            onDeviceConnected?.Invoke(this, new DeviceConnectionUpdateArgs(app, app.isPaired));
        }

        private void Disconnected(SimulatedDevice device)
        {
            RemoteAppDevice app;
            lock (_lock)
            {
                // Unknown ids, including devices ignored while not listening, return without any
                // event.
                if (!_devices.Remove(device.DeviceId, out app))
                    return;
            }
            // The device is told of the disconnect before this manager's subscribers hear of it.
            app.RaiseDisconnect();
            onDeviceDisconnected?.Invoke(this, new DeviceConnectionUpdateArgs(app, app.isPaired));
        }
    }
}
