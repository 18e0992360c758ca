/*
 * Wraps a simulated device as a network app device. Pairing goes through the wrapped device's Pair
 * and Unpair methods, and each outcome is announced on the pairing events. The received event
 * fires before the attempt, and then exactly one of paired or denied follows. Endpoints are built
 * from loopback, or from the caller's IP, plus the communication port. That port must be set
 * before pairing for the pair endpoint to carry it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Entities.Abstractions.Remote;
using Stubs.DeviceService;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A phone app on the network, which pairs with Studio to drive it through the Command API.</summary>
    public class RemoteAppDevice : IJalvorixGenericDevice
    {
        public SimulatedDevice device { get; }

        public event EventHandler onDisconnect;
        public event EventHandler<PairEventArgs> onDevicePaired;
        public event EventHandler<PairEventArgs> onDevicePairRequestReceived;
        public event EventHandler<PairEventArgs> onDevicePairRequestDenied;
        public event EventHandler<PairEventArgs> onDeviceUnpaired;

        public RemoteAppDevice(SimulatedDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Paired state is read from the wrapped device rather than from pairId, so it also follows
        /// pairing done on the device directly.
        /// </summary>
        public bool isPaired => device.PairedUserId != null;
        public IPAddress endpointAddress => IPAddress.Loopback;
        public string deviceName => device.Name;
        public string versionString => device.AppVersion;
        public string ApplicationType => "FaceCapture";
        public IPEndPoint communicationEndpoint => new IPEndPoint(endpointAddress, jalvorixDeviceCommunicationPort);
        public Guid pairId { get; private set; }
        public IPEndPoint pairCommunicationEndpoint { get; private set; }
        /// <summary>
        /// Computed on each read as the current time, so the value never ages.
        /// </summary>
        public long lastKeepAliveTimestamp => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public int jalvorixDeviceCommunicationPort { get; set; }

        public Task StartPairRequest(string ip, string commandApiKey, string userId)
        {
            onDevicePairRequestReceived?.Invoke(this, new PairEventArgs(this));
            // An IP that does not parse denies the request before the device is asked; a refused
            // Pair also denies it.
            if (!IPAddress.TryParse(ip, out IPAddress address) || !device.Pair(commandApiKey, userId))
            {
                onDevicePairRequestDenied?.Invoke(this, new PairEventArgs(this));
                return Task.CompletedTask;
            }
            pairId = Guid.NewGuid();
            pairCommunicationEndpoint = new IPEndPoint(address, jalvorixDeviceCommunicationPort);
            onDevicePaired?.Invoke(this, new PairEventArgs(this));
            return Task.CompletedTask;
        }

        public Task UnPairDevice()
        {
            device.Unpair();
            pairId = Guid.Empty;
            onDeviceUnpaired?.Invoke(this, new PairEventArgs(this));
            return Task.CompletedTask;
        }

        public void RaiseDisconnect() => onDisconnect?.Invoke(this, EventArgs.Empty);
    }
}
