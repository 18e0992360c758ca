/*
 * Manages the curve rows of one layer row. When no data source has been set, it fills itself from
 * that layer row's Curves. It forwards each row's visibility toggle click as
 * onCurveEntryVisibilityChange, keeping the row as sender. Handlers are attached as rows are
 * created and removed before rows are destroyed.
 */
using System;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Studio2.Scripts.Models;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>The curve rows under one layer row of the graph's curve list; passes their visibility toggles on.</summary>
    public class GraphViewCurveEntryElementsManager : EntryGenericInstancer<GraphViewCurveEntry>
    {
        public event EventHandler<TimeCurveContainer> onCurveEntryVisibilityChange;

        private void Start()
        {
            // A data source set before Start wins. The layer row is found by searching up the
            // hierarchy; if it or its value is missing, nothing is set.
            if (DataSource != null) return;
            GraphViewTopLevelEntry layerEntry = GetComponentInParent<GraphViewTopLevelEntry>();
            if (layerEntry != null && layerEntry.value != null) SetDataSource(layerEntry.Curves);
        }

        public void SetLeftPadding(int leftPadding)
        {
            LayoutGroup layoutGroup = container.GetComponent<LayoutGroup>();
            if (layoutGroup == null) return;
            // Changing the padding alone doesn't redo the layout, so the container is marked for
            // rebuild; without a LayoutGroup nothing changes.
            layoutGroup.padding.left = leftPadding;
            LayoutRebuilder.MarkLayoutForRebuild(UnityHelper.GetRectTransform(container));
        }

        protected override void OnEntryToBeCreated(GraphViewCurveEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onGraphVisibilityToggleClick += Entry_onGraphVisibilityToggleClick;
        }

        protected override void OnEntryToBeDestroyed(GraphViewCurveEntry entry)
        {
            // Unsubscribing before the base destroys the row stops a destroyed row from still
            // calling this manager.
            if (entry != null) entry.onGraphVisibilityToggleClick -= Entry_onGraphVisibilityToggleClick;
            base.OnEntryToBeDestroyed(entry);
        }

        private void Entry_onGraphVisibilityToggleClick(object sender, TimeCurveContainer curve) =>
            onCurveEntryVisibilityChange?.Invoke(sender, curve);
    }
}
