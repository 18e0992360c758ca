/*
 * A List<T> that raises events whenever items are added, inserted, removed or moved. It offers
 * both typed events and object-typed ones, so listeners can watch it through the non-generic
 * interfaces. Single-item changes fire their events after the underlying list has changed. Clear,
 * AddRange and RemoveAll wrap their run of per-item events in onMultipleItemSyncing true and then
 * false, so listeners can defer work until the batch ends. Because these members hide rather than
 * override List<T>, calls made through a List<T> reference reach the base methods and raise no
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Events;
using Entities.Abstractions.Helper;
using Serilog;

namespace Entities.Abstractions.Generics {
    public class EventList<T> : List<T>, IEventList<T> {
        private readonly Serilog.ILogger _logger;

        public event EventHandler<object> onObjectAdded;
        public event EventHandler<object> onObjectRemoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;
        public event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        public event EventHandler<T> onItemAdded;
        public event EventHandler<T> onItemRemoved;
        public event EventHandler<bool> onMultipleItemSyncing;

        public EventList() {
            _logger = Logger.GetLogger<EventList<T>>();
        }

        /// <summary>
        /// A null source gives an empty list. Otherwise each item goes through Add in enumeration
        /// order.
        /// </summary>
        public EventList(IEnumerable<T> copyItems) : this() {
            if (copyItems == null)
                return;

            foreach (var item in copyItems) Add(item);
        }

        /// <summary>
        /// Explicit interface indexers return the element as object for the non-generic views.
        /// </summary>
        object IReadOnlyEventList.this[int index] {
            get => this[index];
        }

        object IEventList.this[int index] {
            get => this[index];
        }

        public Type GetDataType() {
            return typeof(T);
        }

        /// <summary>
        /// The added-at index is Count - 1 after the append, so adding to a three-item list reports
        /// index 3.
        /// </summary>
        public void Add(T item) {
            base.Add(item);
            onItemAdded?.Invoke(this, item);
            onObjectAdded?.Invoke(this, item);
            onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, Count - 1));
        }

        /// <summary>
        /// Only the first equal item found by IndexOf is removed. It is routed through RemoveAt so
        /// the removal events fire. If the item is absent, this returns false and raises nothing.
        /// </summary>
        public bool Remove(T item) {
            var index = IndexOf(item);
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }

        public void Insert(int index, T item) {
            base.Insert(index, item);
            onItemAdded?.Invoke(this, item);
            onObjectAdded?.Invoke(this, item);
            onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, index));
        }

        /// <summary>
        /// Removes from the front one item at a time, so every item raises its removal events with
        /// index 0.
        /// </summary>
        public new void Clear() {
            onMultipleItemSyncing?.Invoke(this, true);
            while (Count > 0) {
                RemoveAt(0);
            }

            onMultipleItemSyncing?.Invoke(this, false);
        }

        public new void AddRange(IEnumerable<T> collection) {
            onMultipleItemSyncing?.Invoke(this, true);
            foreach (var val in collection) Add(val);
            onMultipleItemSyncing?.Invoke(this, false);
        }

        /// <summary>
        /// The value is read before removal so the events can carry it together with the index it
        /// occupied.
        /// </summary>
        public new void RemoveAt(int index) {
            var value = this[index];
            base.RemoveAt(index);
            onItemRemoved?.Invoke(this, value);
            onObjectRemoved?.Invoke(this, value);
            onObjectRemovedAt?.Invoke(this, new EventArgsObjectIndex<object>(value, index));
        }

        /// <summary>
        /// The item is removed first, then inserted at 'to' in the shortened list, appending when
        /// 'to' equals the new Count. For example, [a,b,c] with MoveObject(0,2) becomes [b,c] after
        /// the removal, then 2 == Count, so the result is [b,c,a]. Base methods are used, so only
        /// onObjectMoved fires.
        /// </summary>
        public void MoveObject(int from, int to) {
            var value = this[from];

            base.RemoveAt(from);
            if (to == Count) {
                base.Add(value);
            }
            else {
                base.Insert(to, value);
            }

            onObjectMoved?.Invoke(this, new EventArgsMovedObject<object>(value, from, to));
        }

        /// <summary>
        /// Casts to T and forwards to Add(T), so the typed and object events both fire.
        /// </summary>
        public void Add(object value) {
            if ((T)value == null)
                _logger.Error($"[EventList] Add(object) value '{value}' is not of type T '{nameof(T)}'.");

            Add(((T)value));
        }

        public void Insert(int index, object value) {
            if ((T)value == null)
                _logger.Error($"[EventList] Insert(object) value '{value}' is not of type T '{nameof(T)}'.");

            Insert(index, ((T)value));
        }

        public void Remove(object value) {
            if ((T)value == null)
                _logger.Error($"[EventList] Remove(object) value '{value}' is not of type T '{nameof(T)}'.");

            Remove((T)value);
        }

        /// <summary>
        /// Matches are collected with FindAll before any removal, so the list is never changed
        /// while it is being searched. Each match, duplicates included, is then removed by Remove,
        /// which takes the first equal occurrence.
        /// </summary>
        public new void RemoveAll(Predicate<T> predicate) {
            var itemsToRemove = FindAll(x => predicate(x));

            onMultipleItemSyncing?.Invoke(this, true);
            foreach (var item in itemsToRemove)
                Remove(item);
            onMultipleItemSyncing?.Invoke(this, false);
        }

        /// <summary>
        /// Lets subclasses wrap their own bulk changes in the same sync signals.
        /// </summary>
        protected void RaiseOnMultipleItemSyncing(bool syncing) {
            onMultipleItemSyncing?.Invoke(this, syncing);
        }
    }
}
