namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    using global::Studio2.Scripts.Models;
    using System;
	using UnityEngine;
    using UnityEngine.UI;

	/// <summary>
	/// Populate a list of single value entries from entity curve's list of curve container.
	/// </summary>
	public class CurveSingleValueEntryManager : EntryGenericInstancer<GraphPanelCurveSingleValueEntry>
    {
        /// <summary>
        /// Delegate event used when toggle the visibility of the graph.
        /// </summary>
        public event EventHandler<CurveSingleValueEntryContainer> onSingleValueEntryVisibilityToggleClick;

        /// <summary>
        /// Source of the entries, used when no data source has been set yet.
        /// </summary>
        [SerializeField]
        private GraphViewCurveEntry curveEntry;

        [SerializeField]
        private VerticalLayoutGroup containerLayoutGroup;

        /// <summary>
        /// When a single value entry is created assign its value to the corresponding
        /// curve container, so the drawer can use it.
        /// </summary>
        /// <param name="entry">The newly created single value entry.</param>
        protected override void OnEntryToBeCreated(GraphPanelCurveSingleValueEntry entry)
		{
			base.OnEntryToBeCreated(entry);
            // Paired with the unsubscribe in OnEntryToBeDestroyed. Clicks on any entry are
            // forwarded through this manager's own event.
            entry.onSingleValueEntryVisibilityToggleClick += Entry_onSingleValueEntryVisibilityToggleClick;

            // Either this or Start sets the data source from curveEntry.entries, whichever runs
            // first. The null check keeps it from being set twice.
            if (DataSource == null) SetDataSource(curveEntry.entries);
        }

        private void Start()
        {
            if (DataSource == null) SetDataSource(curveEntry.entries);
        }

		protected override void OnEntryToBeDestroyed(GraphPanelCurveSingleValueEntry entry)
		{
			base.OnEntryToBeDestroyed(entry);
			entry.onSingleValueEntryVisibilityToggleClick -= Entry_onSingleValueEntryVisibilityToggleClick;
		}

        /// <summary>
        /// Change the visibility of all the elements in the dropdown menu.
        /// </summary>
        /// <param name="visibility">Element state.</param>
		public void SetVisibilityState(bool visibility)
        {
            // Applies to every created entry; with no entries this does nothing.
            foreach (GraphPanelCurveSingleValueEntry entry in entries)
            {
                entry.SetGraphVisibilityState(visibility);
            }
        }

        /// <summary>
        /// Change the visibility state of the selected single value entry
        /// </summary>
        /// <param name="singleValueEntryContainer">Curve entry that is being handled</param>
        /// <param name="visibility">Element state.</param>
        public void SetVisibilityState(CurveSingleValueEntryContainer singleValueEntryContainer, bool visibility)
        {
            foreach (GraphPanelCurveSingleValueEntry entry in entries)
            {
                // Matches the container by reference and stops at the first match. An unmatched
                // container changes nothing.
                if (entry.value == singleValueEntryContainer)
                {
                    entry.SetGraphVisibilityState(visibility);
                    break;
                }
            }
        }

        /// <summary>
        /// Change the padding of the element's containers so it can look aligned
        /// with the selection dot from the graph section
        /// </summary>
        /// <param name="leftPadding">Left padding, this uses the left padding of the selection dot</param>
        public void SetLayoutLeftPadding(int leftPadding)
        {
            containerLayoutGroup.padding.left = leftPadding;
        }

        /// <summary>
        /// Sets the spacing from the selection dot from the graph so it can look aligned
        /// with the selection dot from the graph section.
        /// </summary>
        /// <param name="leftPadding">Left padding, this uses the left padding of the selection dot</param>
        public void SetSpacingFromSelectionDot(int leftPadding)
        {
            foreach(GraphPanelCurveSingleValueEntry entry in entries)
            {
                entry.SetSpacingFromSelectionDot(leftPadding);
            }
        }

		private void Entry_onSingleValueEntryVisibilityToggleClick(object sender, CurveSingleValueEntryContainer e)
		{
			// No null check: a click with no subscriber on this manager throws
			// NullReferenceException.
			onSingleValueEntryVisibilityToggleClick.Invoke(sender, e);
		}
	}
}
