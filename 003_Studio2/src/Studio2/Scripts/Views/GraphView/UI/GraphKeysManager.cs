/*
 * Sits between the graph's key entries and the graph view. Each new entry gets the shared animator
 * controller and has its click and drag events wired here; they are unwired before the entry is
 * destroyed. Selection lives in _selectedEntries and changes only through SetSelected, which keeps
 * the list, each entry's own selected look and the add and remove events in step. Drag events are
 * forwarded unchanged, with the entry as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animator;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// The keys of one graph: creates a GraphKeyEntry per GraphKey, keeps which are selected (a click selects only that
    /// key, with Ctrl or Shift it toggles the key; a box selects the keys inside it) and passes the entries' drags on.
    /// </summary>
    public class GraphKeysManager : EntryGenericInstancer<GraphKeyEntry>
    {
        /// <summary>
        /// Keeps the order of selection; no entry appears twice, because SetSelected checks
        /// Contains first.
        /// </summary>
        private readonly List<GraphKeyEntry> _selectedEntries = new List<GraphKeyEntry>();

        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private EventVariable<WorldAnimatorController> _worldAnimatorController;

        public event EventHandler onOnlyThisKeySelected;
        public event EventHandler<GraphKey> onSelectedKeyAdded;
        public event EventHandler<GraphKey> onSelectedKeyRemoved;
        public event EventHandler<GraphKeyDragEventArgs> onKeyStartedDragging;
        public event EventHandler<GraphKeyDragEventArgs> onKeyDragging;
        public event EventHandler<GraphKeyDragEventArgs> onKeyEndedDragging;

        public RectTransform GetKeysContainer() => container as RectTransform;

        /// <summary>
        /// Returns a copy, so callers can't alter the selection without going through SetSelected.
        /// </summary>
        public List<GraphKeyEntry> GetSelectedKeyEntries() => new List<GraphKeyEntry>(_selectedEntries);

        protected override void OnEntryToBeCreated(GraphKeyEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.UpdateWorldAnimatorController(_worldAnimatorController);
            entry.onGraphKeyEntryClicked += Entry_onGraphKeyEntryClicked;
            entry.onGraphKeyBeginDragging += Entry_onGraphKeyBeginDragging;
            entry.onGraphKeyDragging += Entry_onGraphKeyDragging;
            entry.onGraphKeyEndedDragging += Entry_onGraphKeyEndedDragging;
        }

        protected override void OnEntryToBeDestroyed(GraphKeyEntry entry)
        {
            if (entry != null)
            {
                entry.onGraphKeyEntryClicked -= Entry_onGraphKeyEntryClicked;
                entry.onGraphKeyBeginDragging -= Entry_onGraphKeyBeginDragging;
                entry.onGraphKeyDragging -= Entry_onGraphKeyDragging;
                entry.onGraphKeyEndedDragging -= Entry_onGraphKeyEndedDragging;
                // Deselecting here takes the entry out of the selection and raises
                // onSelectedKeyRemoved before it goes away.
                SetSelected(entry, false);
            }
            base.OnEntryToBeDestroyed(entry);
        }

        public void RefreshAllEntries()
        {
            foreach (GraphKeyEntry entry in entries) entry.RefreshGraph();
        }

        /// <summary>Selects the keys inside the box (times in seconds, values in curve units) and deselects the rest.</summary>
        public void UpdateSelectionInKeys(float startTime, float endTime, float startValue, float endValue)
        {
            // Min and Max let the box be dragged in any direction; keys on its edges count as
            // inside.
            float minTime = Mathf.Min(startTime, endTime), maxTime = Mathf.Max(startTime, endTime);
            float minValue = Mathf.Min(startValue, endValue), maxValue = Mathf.Max(startValue, endValue);
            foreach (GraphKeyEntry entry in entries)
            {
                float time = (float)entry.value.keyInfo.time.GetSeconds();
                float value = entry.value.keyInfo.value;
                // Only keys whose state actually changes raise an event, since SetSelected returns
                // early otherwise.
                SetSelected(entry, time >= minTime && time <= maxTime && value >= minValue && value <= maxValue);
            }
        }

        public void DeselectAllKeys()
        {
            // ToList copies the list, because SetSelected removes from _selectedEntries while the
            // loop runs.
            foreach (GraphKeyEntry entry in _selectedEntries.ToList()) SetSelected(entry, false);
        }

        /// <summary>Takes the selected keys out of the keys shown.</summary>
        public void DeleteSelectedKeys()
        {
            // The keys are collected first, because DeselectAllKeys empties the list they come
            // from.
            List<GraphKey> keys = _selectedEntries.Select(e => e.value).ToList();
            DeselectAllKeys();
            // Keys are removed only when the data source is a list of GraphKey; otherwise they are
            // just deselected.
            if (DataSource is IList<GraphKey> shownKeys)
                foreach (GraphKey key in keys) shownKeys.Remove(key);
        }

        public void SetBezierHandlesGlobalVisibility(bool visible)
        {
            foreach (GraphKeyEntry entry in entries) entry.SetBezierHandlesGlobalVisibility(visible);
        }

        private void SetSelected(GraphKeyEntry entry, bool selected)
        {
            // Does nothing when the state already matches, so repeated calls raise no duplicate
            // events.
            if (selected == _selectedEntries.Contains(entry)) return;
            if (selected) _selectedEntries.Add(entry);
            else _selectedEntries.Remove(entry);
            entry.SetLocalSelected(selected);
            if (selected) onSelectedKeyAdded?.Invoke(this, entry.value);
            else onSelectedKeyRemoved?.Invoke(this, entry.value);
        }

        private void Entry_onGraphKeyEntryClicked(object sender, PointerEventData e)
        {
            var entry = (GraphKeyEntry)sender;
            // The modifier keys are read from Input at the moment the click event arrives.
            bool toggle = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                          Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (toggle)
            {
                SetSelected(entry, !_selectedEntries.Contains(entry));
                return;
            }
            // Other keys are deselected before this one is selected, so listeners get the removes
            // first and the add last. ToList again keeps the list from changing during the loop.
            foreach (GraphKeyEntry other in _selectedEntries.Where(x => x != entry).ToList()) SetSelected(other, false);
            SetSelected(entry, true);
            // Raised on every plain click, even when this key was already the only one selected.
            onOnlyThisKeySelected?.Invoke(this, EventArgs.Empty);
        }

        private void Entry_onGraphKeyBeginDragging(object sender, GraphKeyDragEventArgs e) => onKeyStartedDragging?.Invoke(sender, e);

        private void Entry_onGraphKeyDragging(object sender, GraphKeyDragEventArgs e) => onKeyDragging?.Invoke(sender, e);

        private void Entry_onGraphKeyEndedDragging(object sender, GraphKeyDragEventArgs e) => onKeyEndedDragging?.Invoke(sender, e);
    }
}
