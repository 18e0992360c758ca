/*
 * Event data holding a value before and after a change; both are fixed when the object is built.
 */
using System;

namespace Entities.Abstractions.Events {
    public class EventArgsMultiple<T> : EventArgs {
        public T previousValue { get; private set; }
        public T nextValue { get; private set; }

        public EventArgsMultiple(T previousValue, T nextValue) {
            this.previousValue = previousValue;
            this.nextValue = nextValue;
        }
    }
}
