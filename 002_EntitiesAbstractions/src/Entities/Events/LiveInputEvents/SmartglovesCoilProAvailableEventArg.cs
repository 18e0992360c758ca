using System;

namespace Entities.Events.LiveInputEvents {
    public class SmartglovesCoilProAvailableEventArg : EventArgs {
        /// <summary>Whether the glove's assigned Coil Pro is live now.</summary>
        public bool IsCoilProAvailable { get; }

        public SmartglovesCoilProAvailableEventArg(bool isCoilProAvailable) => IsCoilProAvailable = isCoilProAvailable;
    }
}
