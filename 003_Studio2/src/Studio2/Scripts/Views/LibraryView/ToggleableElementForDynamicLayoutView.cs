/*
 * Base view for a toggleable chip shown in a wrapping row layout. It holds the toggle state and
 * the layout visibility flag, and exposes its text's preferred width for sizing. On Toggle it asks
 * listeners to switch state rather than switching itself.
 */
using System;
using Studio2.Scripts.Models;
using TMPro;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
	public abstract class ToggleableElementForDynamicLayoutView<ValueType>: DataViewEntryWithProperty<ValueType>, IFilterToggleable<ValueType>, IToggleStateSettable
		where ValueType : class
	{
		[SerializeField] protected TextMeshProUGUI text;

		public abstract string Name { get; }

		public abstract void Toggle();

		public bool IsToggleOn { get; private set; }

		public Color TextColor => IsToggleOn ? textColorSelected : textColorUnselected;

		public event EventHandler<ToggleActionArgs<ValueType>> onFilterToggled;
		
		public bool isVisibleInHorizontalLayout { get; private set; }
		
		
		protected readonly Color textColorUnselected = new Color(204, 204, 204);
		protected readonly Color textColorSelected = new Color(0, 0, 0);

		public float GetPreferredWidth()
		{
			return text.preferredWidth;
		}

		public void SetVisibilityStateInHorizontalLayout(bool visibilityState)
		{
			isVisibleInHorizontalLayout = visibilityState;
		}

		/// <summary>
		/// The owner applies the outcome here; raising value changed lets bound views refresh,
		/// including TextColor.
		/// </summary>
		public void SetToggleState(bool state)
		{
			IsToggleOn = state;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Passes the requested state, the opposite of IsToggleOn; IsToggleOn itself changes only
		/// through SetToggleState.
		/// </summary>
		protected void RaiseOnToggle()
		{
			onFilterToggled?.Invoke(this, new ToggleActionArgs<ValueType>(value, !IsToggleOn));
		}
	}
}
