/*
 * Contract for finding and pairing remote devices. Listening is started and stopped explicitly,
 * found devices are returned as a collection, and connections and disconnections raise events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Entities.Abstractions.Remote {
	public interface IRemoteApiDeviceManager {
		event EventHandler<DeviceConnectionUpdateArgs> onDeviceConnected;
		event EventHandler<DeviceConnectionUpdateArgs> onDeviceDisconnected;
		Task PairDevice(IJalvorixGenericDevice targetDevice, string commandApiKey, string userId);
		ICollection<IJalvorixGenericDevice> GetDevices();
		bool HasDetectedDevices();
		void StartListening();
		void StopListening();
	}
}
