/*
 * Event data for a device's connection change: the device, whether it was paired, and its name,
 * which is null when the device is null.
 */
using System;

namespace Entities.Abstractions.Remote {
	public class DeviceConnectionUpdateArgs : EventArgs {
		public IJalvorixGenericDevice Device { get; }
		public bool WasPaired { get; }
		public string DeviceName => Device?.deviceName;

		public DeviceConnectionUpdateArgs(IJalvorixGenericDevice device, bool wasPaired) {
			Device = device;
			WasPaired = wasPaired;
		}
	}
}
