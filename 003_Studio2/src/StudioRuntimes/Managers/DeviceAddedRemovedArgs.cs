using System;
using StudioRuntimes.JalvorixDevices;

namespace StudioRuntimes.Managers
{
    /// <summary>A device came or went, over the given connection.</summary>
    public class DeviceAddedRemovedArgs : EventArgs
    {
        public IJalvorixDevice Device { get; }
        public bool Added { get; }
        public ConnectionType ConnectionType { get; }

        public DeviceAddedRemovedArgs(IJalvorixDevice device, bool added, ConnectionType connectionType)
        {
            Device = device;
            Added = added;
            ConnectionType = connectionType;
        }

        /// <summary>The same, in the order the header's device button gives them.</summary>
        public DeviceAddedRemovedArgs(IJalvorixDevice device, ConnectionType connectionType, bool added) : this(device, added, connectionType)
        {
        }
    }
}
