/*
 * A Stack<T> that raises the same family of add, remove and sync events as the list, with Add
 * mapped to Push. Event indices are count-based. Push reports Count after pushing and Pop reports
 * Count before popping, so one item reports the same number both ways: pushing onto two items
 * reports 3, and popping it reports 3. Clear, AddRange and Remove wrap their repeated pops or
 * pushes in onMultipleItemSyncing true and then false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Events;
using Entities.Abstractions.Helper;
using Serilog;

namespace Entities.Abstractions.Generics {
    public class EventStack<T> : Stack<T>, IEventStack<T>{
        private readonly Serilog.ILogger _logger;
        
        public event EventHandler<T> onItemAdded;
        public event EventHandler<T> onItemRemoved;
        public event EventHandler<object> onObjectAdded;
        public event EventHandler<object> onObjectRemoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;
        public event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        public event EventHandler<bool> onMultipleItemSyncing;

        public bool IsReadOnly {
            get => false;
        }

        public EventStack() {
            _logger = Logger.GetLogger<EventList<T>>();
        }
        
        /// <summary>
        /// Items are pushed in enumeration order, so the last item ends up on top.
        /// </summary>
        public EventStack(IEnumerable<T> copyItems) {
            if (copyItems == null)
                return;

            foreach (var item in copyItems) Push(item);
        }


        /// <summary>
        /// A null sequence is a no-op and raises no events, not even the sync signals.
        /// </summary>
        public new void AddRange(IEnumerable<T> items) {
            if (items == null)
                return;

            onMultipleItemSyncing?.Invoke(this, true);
            foreach (var item in items) Push(item);
            onMultipleItemSyncing?.Invoke(this, false);
        }
        
        
        public Type GetDataType() {
            return typeof(T);
        }

        public new void Push(T item) {
            base.Push(item);
            onItemAdded?.Invoke(this, item);
            onObjectAdded?.Invoke(this, item);
            onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, this.Count));
        }

        /// <summary>
        /// Count is captured before popping so the removed index matches the one Push reported for
        /// this item.
        /// </summary>
        public new T Pop() {
            var index = Count;
            var val = base.Pop();
            onItemRemoved?.Invoke(this, val);
            onObjectRemoved?.Invoke(this, val);
            onObjectRemovedAt?.Invoke(this, new EventArgsObjectIndex<object>(val, index));
            return val;
        }

        public new void Clear() {
            onMultipleItemSyncing?.Invoke(this, true);
            while (Count > 0) {
                Pop();
            }
            onMultipleItemSyncing?.Invoke(this, false);
        }

        public void Add(T item) => Push(item);

        /// <summary>
        /// Pops every item above the first match, then the match itself, and each pop raises
        /// removal events. With c on top of b on top of a, Remove(b) pops c, then b.
        /// </summary>
        public bool Remove(T item) {
            if (!base.Contains(item)) return false;
            
            onMultipleItemSyncing?.Invoke(this, true);
            while (!item.Equals(Peek())) {
                Pop();
            }
            Pop();
            onMultipleItemSyncing?.Invoke(this, false);
            return true;
        }

        /// <summary>
        /// Explicit ICollection&lt;T&gt; members forward straight to Stack&lt;T&gt;.
        /// </summary>
        bool ICollection<T>.Contains(T item) => base.Contains(item);
        
        void ICollection<T>.CopyTo(T[] array, int arrayIndex) => base.CopyTo(array, arrayIndex);
    }
}
