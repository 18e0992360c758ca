/*
 * Makes key selection and dragging act as one shared operation across every graph entry created by
 * the base instancer. Each entry's selection and drag events are subscribed when it is created and
 * unsubscribed when it is destroyed. A drag that starts in any entry is passed to all entries, so
 * selected keys in every curve move together. A running list of selected keys across entries
 * decides whether Bezier handles are shown: they stay visible only while at most one key is
 * selected.
 */
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.GraphView.UI;
using System;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class GraphElementsManager : EntryGenericInstancer<GraphInterfaceEntry>
    {
        /// <summary>
        /// Selected keys across all entries, kept in step by the added and removed events; its
        /// count drives handle visibility.
        /// </summary>
        List<GraphKey> totalSelectedKeys = new List<GraphKey>();

        public event EventHandler<GraphInterfaceEntry> onGraphEntryAdded;
        public event EventHandler<GraphInterfaceEntry> onGraphEntryRemoved;

        /// <summary>
        /// Cached so entries are told only when the state flips; starts true, matching an empty
        /// selection.
        /// </summary>
        bool globalBezierHandleVisibilityState = true;

        protected override void OnEntryToBeCreated(GraphInterfaceEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onSelectSingleKeyInThisEntry += NewEntry_onSelectSingleKeyInThisEntry;
            entry.onSelectedKeyAdded += Entry_onSelectedKeyAdded;
            entry.onSelectedKeyRemoved += Entry_onSelectedKeyRemoved;
            entry.onKeyStartDragging += Entry_onKeyStartDragging;
            entry.onKeyDragging += Entry_onKeyDragging;
            entry.onKeyEndDragging += Entry_onKeyEndDragging;

            onGraphEntryAdded?.Invoke(this, entry);
        }

        private void UpdateBezierHandleVisibility()
        {
            // Example: with one selected key the result is true and handles show; selecting a
            // second makes it false, and every entry hides its handles.
            var newBezierHandleVisibilityState = totalSelectedKeys.Count <= 1;
            if(newBezierHandleVisibilityState != globalBezierHandleVisibilityState)
            {
                globalBezierHandleVisibilityState = newBezierHandleVisibilityState;
                foreach (var entry in entries)
                {
                    entry.SetBezierHandleVisibility(globalBezierHandleVisibilityState);
                }
            }
        }

        protected override void OnEntryToBeDestroyed(GraphInterfaceEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            // Runs while this manager's handlers are still attached, so any selection-removed
            // events it raises still update totalSelectedKeys.
            entry.DeselectAllKeys();

            entry.onSelectSingleKeyInThisEntry -= NewEntry_onSelectSingleKeyInThisEntry;
            entry.onSelectedKeyAdded -= Entry_onSelectedKeyAdded;
            entry.onSelectedKeyRemoved -= Entry_onSelectedKeyRemoved;
            entry.onKeyStartDragging -= Entry_onKeyStartDragging;
            entry.onKeyDragging -= Entry_onKeyDragging;
            entry.onKeyEndDragging -= Entry_onKeyEndDragging;

            onGraphEntryRemoved?.Invoke(this, entry);
        }


        public void DeleteSelectedKeys()
        {
            foreach (var entry in entries)
                entry.DeleteSelectedKeys();
        }


        /// <summary>
        /// Start, move and end are each sent to every entry, not just the sender, so keys selected
        /// in other curves join the same drag.
        /// </summary>
        void Entry_onKeyStartDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var entry in entries)
                entry.CommandStartKeyDragging();
        }
        void Entry_onKeyDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var entry in entries)
                entry.MoveSelectedKeys(e);
        }
        void Entry_onKeyEndDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var entry in entries)
                entry.CommandEndKeyDragging();
        }

        void Entry_onSelectedKeyAdded(object sender, GraphKey e)
        {
            totalSelectedKeys.Add(e);
            UpdateBezierHandleVisibility();
        }
        void Entry_onSelectedKeyRemoved(object sender, GraphKey e)
        {
            totalSelectedKeys.Remove(e);
            UpdateBezierHandleVisibility();
        }

        /// <summary>
        /// Selecting a single key in one entry clears the selection in every other entry; the
        /// sender keeps its own.
        /// </summary>
        void NewEntry_onSelectSingleKeyInThisEntry(object sender, EventArgs e)
        {
            foreach (var entry in entries)
            {
                if (sender != entry)
                {
                    entry.DeselectAllKeys();
                }
            }
        }
    }
}
