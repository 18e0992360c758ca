/*
 * Event data pairing an affected value with its position in the collection that raised the event.
 */
using System;

namespace Entities.Abstractions.Events {
    public class EventArgsObjectIndex<T> : EventArgs {
        public T value { get; private set; }
        public int index { get; private set; }

        public EventArgsObjectIndex(T value, int index) {
            this.value = value;
            this.index = index;
        }
    }
}
