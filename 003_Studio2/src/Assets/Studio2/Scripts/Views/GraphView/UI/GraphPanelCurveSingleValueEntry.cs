namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// This class represents a single value entry from the elements located in the dropdown list
    /// from the entity icon.
    /// </summary>
    public class GraphPanelCurveSingleValueEntry : DataViewEntryWithProperty<CurveSingleValueEntryContainer>
	{
		/// <summary>
		/// Delegate event used when toggle the visibility of the graph.
		/// </summary>
		public event EventHandler<CurveSingleValueEntryContainer> onSingleValueEntryVisibilityToggleClick;

		[SerializeField]
		private HorizontalLayoutGroup layoutGroup;

		protected override string ViewName { get => value.name; }

        /// <summary>
        /// This method is invoked when this entry is destroyed. Allowing to unsubscribe delegates for performance.
        /// </summary>
        public override void OnEntryDestroyed()
		{
			base.OnEntryDestroyed();
			// Must stay paired with the subscribe in OnEntryStart, or the container keeps calling
			// into a destroyed entry.
			value.isVisible.onValueChanged -= IsVisible_onValueChanged;
		}
		
		protected override void OnEntryStart()
		{
			base.OnEntryStart();
			value.isVisible.onValueChanged += IsVisible_onValueChanged;
		}

		private void IsVisible_onValueChanged(object sender, bool e)
		{
			// Redraws the entry when visibility is changed from outside, for example by the
			// manager's SetVisibilityState, not only by clicks here.
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Change the graph visibility value for the given member.
		/// </summary>
		/// <param name="visibility">True means is visible and can show on the graph panel.</param>
		public void SetGraphVisibilityState(bool visibility)
		{
			value.SetVisibility(visibility);
		}

		/// <summary>
		/// Modify the layout group spacing by the value given.
		/// </summary>
		/// <param name="spacing">Value to modify the spacing.</param>
		public void SetSpacingFromSelectionDot(int spacing)
		{
			layoutGroup.spacing = spacing;
		}

		/// <summary>
		/// Let the user toggle the visibility of the single value entry container.
		/// </summary>
		public void ToggleGraphVisibility()
		{
			// Flips the state first, so listeners receive the container already holding its new
			// visibility. The event has no null check and needs a subscriber.
			value.SetVisibility(!value.isVisible);
			onSingleValueEntryVisibilityToggleClick.Invoke(this, value);
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Get the name of the single value entry.
		/// </summary>
		public string Name => ViewName;

		/// <summary>
		/// For UI purposes we need to know if this entry is visible or not.
		/// </summary>
		public bool VisibleGraph => value.isVisible;

		/// <summary>
		/// This is the representation color of the curve graph.
		/// </summary>
		public Color IndicatorColor => value.graphColor;
	}
}
