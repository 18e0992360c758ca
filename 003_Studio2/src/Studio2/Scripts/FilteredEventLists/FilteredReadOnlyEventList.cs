/*
 * Keeps a filtered, sorted and limited view of a source IReadOnlyEventList and raises its own add,
 * remove and move events as that view changes. Assigning a source subscribes to the source's
 * events and rebuilds the view. Each rebuild runs the rule's filter, sort and limit, then mirrors
 * the result into _filteredList through removes, inserts and moves. A rule must be set before a
 * source is assigned, because assigning rebuilds at once. While the source reports a batch sync,
 * rebuilds are held back until the batch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.FilteredEventLists
{
    [Serializable]
    public class FilteredReadOnlyEventList : IReadOnlyEventList
    {
        /// <summary>
        /// Replacing the rule does not rebuild the view; call UpdateFilteredList afterwards to
        /// apply the new rule.
        /// </summary>
        public IFilteredEventListRule FilterRule { get; private set; }

        private IReadOnlyEventList _eventList;

        /// <summary>
        /// The visible view: the indexer, Count, CopyTo and enumeration all read this list, not the
        /// source.
        /// </summary>
        private readonly List<object> _filteredList = new List<object>();


        /// <summary>
        /// True while the source reports a batch sync. The add and remove callbacks return early
        /// during a batch, so the view is rebuilt once at the end instead of once per item.
        /// </summary>
        private bool _isSyncing;


        #region Events

        public event EventHandler<object> onObjectAdded;
        public event EventHandler<object> onObjectRemoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        public event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;
        public event EventHandler<bool> onMultipleItemSyncing;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the rule and the source unset. Call UpdateFilterRule before AssignEventList, or
        /// the rebuild inside AssignEventList throws.
        /// </summary>
        public FilteredReadOnlyEventList()
        {
        }


        public FilteredReadOnlyEventList(IFilteredEventListRule filterRule, IReadOnlyEventList eventList)
        {
            // The rule is set first because AssignEventList rebuilds immediately, and
            // UpdateFilteredList throws without a rule.
            UpdateFilterRule(filterRule);

            AssignEventList(eventList);
        }


        public void UpdateFilterRule(IFilteredEventListRule filterRule)
        {
            FilterRule = filterRule;
        }

        #endregion


        public void AssignEventList(IReadOnlyEventList eventList)
        {
            // Detaches from any previous source and empties the view, raising onObjectRemoved for
            // each item. Subscribers start from empty before the new source's items arrive.
            ClearEventList();

            _eventList = eventList;

            AddListeners();

            UpdateFilteredList();
        }


        /// <summary>
        /// Dereferences _eventList, so a source must already be assigned.
        /// </summary>
        public void AddListeners()
        {
            _eventList.onObjectAdded += EventList_onObjectAdded;
            _eventList.onObjectRemoved += EventList_onObjectRemoved;
            _eventList.onMultipleItemSyncing += EventList_onMultipleItemSyncing;
        }


        public void UpdateFilteredList()
        {
            if (FilterRule == null)
            {
                throw new Exception("Trying to filter list without rule.");
            }

            // The source is passed to the rule through an as-cast to IEnumerable<object>.
            IEnumerable<object> filteredList = FilterRule.FilterList(_eventList as IEnumerable<object>);

            filteredList = FilterRule.SortList(filteredList);

            filteredList = FilterRule.LimitList(filteredList);

            // ToList forces the lazy filter, sort and limit chain to run once, so the mirror works
            // against a fixed snapshot.
            MirrorFilteredListToUpdatedList(filteredList.ToList());
        }


        public void Dispose()
        {
            ClearEventList();
        }


        #region Collection

        public object this[int index] => _filteredList[index];

        public int Count => _filteredList.Count;

        public IEnumerator GetEnumerator()
        {
            return _filteredList.GetEnumerator();
        }

        public Type GetDataType()
        {
            return _eventList.GetDataType();
        }

        public bool IsSynchronized { get; }

        public object SyncRoot { get; }
        public void CopyTo(Array array, int index)
        {
            ((ICollection) _filteredList).CopyTo(array, index);
        }

        #endregion


        #region Helpers

        /// <summary>
        /// Does nothing on the first assignment, because there is no earlier source to detach from
        /// yet.
        /// </summary>
        private void ClearEventList()
        {
            if (_eventList == null)
            {
                return;
            }

            Clear();

            _eventList.onObjectAdded -= EventList_onObjectAdded;
            _eventList.onObjectRemoved -= EventList_onObjectRemoved;
            _eventList.onMultipleItemSyncing -= EventList_onMultipleItemSyncing;
        }


        private void Clear()
        {
            // Iterates over a copy, because removing items from the list being enumerated would
            // throw InvalidOperationException.
            foreach (object item in new List<object>(_filteredList))
            {
                _filteredList.Remove(item);

                onObjectRemoved?.Invoke(this, item);
            }
        }


        /// <summary>
        /// Reorders _filteredList in place to match incomingList, matching items by default
        /// equality. It first removes items absent from the new result, then walks the new result
        /// and inserts or moves each item to its index. Example: with current [A, B, C] and
        /// incoming [C, A], B is removed, giving [A, C]. At i = 0, C sits at 1, so it is moved to
        /// 0, giving [C, A] and onObjectMoved(C, 1, 0). At i = 1, A already sits at 1 and is
        /// skipped.
        /// </summary>
        private void MirrorFilteredListToUpdatedList(List<object> incomingList)
        {
            // Remove items not in the incomingList
            IEnumerable<object> itemsToRemove = _filteredList.Except(incomingList);
            // Except is lazy over _filteredList and yields distinct items. ToList snapshots them
            // so that removing from _filteredList does not break the enumeration.
            foreach (object item in itemsToRemove.ToList())
            {
                _filteredList.Remove(item);
                onObjectRemoved?.Invoke(this, item);
            }

            // Add or Move Items.
            for (int i = 0; i < incomingList.Count; i++)
            {
                object item = incomingList[i];
                bool wasNewAddition = true;

                // Find Current Index of Item.
                int currentIndex = _filteredList.IndexOf(item);

                // If Current Index is Same As Incoming, continue;
                if (currentIndex == i)
                {
                    continue;
                }

                // Remove Previous Instance and signal item wasn't a New Addition.
                if (currentIndex != -1)
                {
                    wasNewAddition = false;

                    // The moved event reports currentIndex as it was before this removal.
                    _filteredList.Remove(item);
                }

                // Inserting at i is in range because indices 0 to i-1 already match incomingList,
                // so the list holds at least i items.
                _filteredList.Insert(i, item);

                if (wasNewAddition)
                {
                    onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, i));
                }
                else
                {
                    onObjectMoved?.Invoke(this, new EventArgsMovedObject<object>(item, currentIndex, i));
                }
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Ending a batch (false) triggers one rebuild that covers every change made during it;
        /// starting a batch only sets the flag.
        /// </summary>
        private void EventList_onMultipleItemSyncing(object sender, bool e)
        {
            _isSyncing = e;

            if (!_isSyncing)
            {
                UpdateFilteredList();
            }
        }


        /// <summary>
        /// Any added item may pass the filter, so outside a batch the view is always rebuilt.
        /// </summary>
        private void EventList_onObjectAdded(object sender, object e)
        {
            if (_isSyncing)
            {
                return;
            }

            UpdateFilteredList();
        }


        private void EventList_onObjectRemoved(object sender, object e)
        {
            if (_isSyncing)
            {
                return;
            }

            // Rebuilds only when the removed item was shown in the view; removing an item the view
            // did not contain skips the rebuild.
            if (_filteredList.Contains(e))
            {
                UpdateFilteredList();
            }
        }

        #endregion
    }
}
