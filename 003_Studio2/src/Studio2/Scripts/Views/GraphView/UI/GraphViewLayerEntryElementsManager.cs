/*
 * Manages the layer rows of the curve list and passes each row's curve visibility change on as its
 * own onCurveEntryVisibilityChange, keeping the row as sender, so a listener subscribes once here
 * instead of to each row.
 */
using System;
using Assets.Studio2.Scripts.Views.GraphView;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>The layer rows of the graph's curve list; passes their curves' visibility toggles on.</summary>
    public class GraphViewLayerEntryElementsManager : EntryGenericInstancer<GraphViewTopLevelEntry>
    {
        public event EventHandler<TimeCurveContainer> onCurveEntryVisibilityChange;

        protected override void OnEntryToBeCreated(GraphViewTopLevelEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onCurveLayerEntryVisibilityChange += Entry_onCurveLayerEntryVisibilityChange;
        }

        protected override void OnEntryToBeDestroyed(GraphViewTopLevelEntry entry)
        {
            // The handler is removed before the base destroys the row, so a destroyed row no
            // longer reaches this manager.
            if (entry != null) entry.onCurveLayerEntryVisibilityChange -= Entry_onCurveLayerEntryVisibilityChange;
            base.OnEntryToBeDestroyed(entry);
        }

        private void Entry_onCurveLayerEntryVisibilityChange(object sender, TimeCurveContainer curve) =>
            onCurveEntryVisibilityChange?.Invoke(sender, curve);
    }
}
