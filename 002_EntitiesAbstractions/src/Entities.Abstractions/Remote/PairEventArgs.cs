/*
 * Event data carrying the device a pairing event concerns.
 */
using System;

namespace Entities.Abstractions.Remote {
	public class PairEventArgs : EventArgs {
		public IJalvorixGenericDevice Device { get; }

		public PairEventArgs(IJalvorixGenericDevice device) {
			Device = device;
		}
	}
}
