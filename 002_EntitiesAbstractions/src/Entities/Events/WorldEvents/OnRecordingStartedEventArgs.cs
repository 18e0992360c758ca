/*
 * Event data holding the entities a recording covers, stored exactly as the caller passed them.
 */
using System;
using System.Collections.Generic;

namespace Entities.Events.WorldEvents {
    public class OnRecordingStartedEventArgs : EventArgs {
        public IEnumerable<Entity> EntitiesBeingRecorded { get; }

        public OnRecordingStartedEventArgs(IEnumerable<Entity> entitiesBeingRecorded) => EntitiesBeingRecorded = entitiesBeingRecorded;
    }
}
