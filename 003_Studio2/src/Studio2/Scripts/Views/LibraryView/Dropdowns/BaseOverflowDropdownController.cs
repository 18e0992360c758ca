/*
 * Abstract base for overflow dropdowns: it holds the hidden entries list that the bound panel
 * reads, raises a value change when that list is swapped, and relays toggle events from an
 * overflow elements manager as its own onFilterToggled.
 */
using System;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.Dropdowns
{
	public abstract class BaseOverflowDropdownController<TValueType> : FloatingPanelSerializedProperty where TValueType : class
	{
		#region UI Elements

		[Header("Floating Panel Selection")]
		[SerializeField]
		private FloatingPanelIdentity selectedFloatingPanelIdentity;

		#endregion
		
		#region Logic

		public override FloatingPanelIdentity Identity => selectedFloatingPanelIdentity;
        
		public event EventHandler<ToggleActionArgs<TValueType>> onFilterToggled;

		public void SetHiddenCollectionsEventList(EventList<TValueType> collectionParameters)
		{
			// The list reference itself is replaced, not copied into; raising the change makes the
			// bindings re-read it.
			hiddenEntries = collectionParameters;
			RaiseOnValueChanged();
		}
        
		protected void OverflowElementsManager_onFilterToggled(object sender, ToggleActionArgs<TValueType> toggleActionArgs)
		{
			onFilterToggled?.Invoke(this, toggleActionArgs);
		}

		/// <summary>
		/// Starts as an empty list so the bindings have something to read before a list is set.
		/// </summary>
		protected EventList<TValueType> hiddenEntries = new EventList<TValueType>();
        
		#endregion
	}
}
