using System;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;

namespace Entities.Events.WorldEvents {
    public class PairStatusEventArgs : EventArgs {
        /// <summary>The live action of the device paired or unpaired.</summary>
        public BaseLiveAction LiveAction { get; }
        /// <summary>The live clip of the actor the device was paired to or unpaired from.</summary>
        public ActorClip LiveClip { get; }
        public bool WasPaired { get; }

        public PairStatusEventArgs(BaseLiveAction liveAction, ActorClip liveClip, bool wasPaired) {
            LiveAction = liveAction;
            LiveClip = liveClip;
            WasPaired = wasPaired;
        }
    }
}
