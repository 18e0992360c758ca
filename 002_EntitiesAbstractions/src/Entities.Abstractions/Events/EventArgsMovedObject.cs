/*
 * Event data for an item that changed position, carrying the item with the index it left and the
 * index it moved to.
 */
using System;

namespace Entities.Abstractions.Events {
    public class EventArgsMovedObject<T> : EventArgs {
        public T value { get; private set; }
        /// <summary>
        /// Index the value held before the move.
        /// </summary>
        public int previousIndex { get; private set; }
        /// <summary>
        /// Index the value holds once the move is done.
        /// </summary>
        public int nextIndex { get; private set; }

        public EventArgsMovedObject(T value, int previousIndex, int nextIndex) {
            this.value = value;
            this.previousIndex = previousIndex;
            this.nextIndex = nextIndex;
        }
    }
}
