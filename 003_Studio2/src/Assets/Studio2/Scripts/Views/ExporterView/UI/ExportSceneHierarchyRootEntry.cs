/*
 * Presents an Entity as a selectable list entry labelled with its name, with a live-root check and
 * togglable expansion.
 */
namespace Assets.Studio2.Scripts.Views.ExporterView.UI
{
	using Entities;
	using UnityEngine;
	using global::Studio2.Scripts.Models;

	public class ExportSceneHierarchyRootEntry : SelectedListDataViewEntryWithProperty<Entity>
	{
		protected override string ViewName => value.name;

		public override string displayName => ViewName;

		public bool IsRootAndLiveEntry => value.IsRoot() && value.isLive;

		public string EntityName => value.name;

		public bool IsExpanded { get; private set; } = false;

		public void ToggleExpand()
		{
			IsExpanded = !IsExpanded;
			// Raised after the flip, so listeners read the new state.
			RaiseOnValueChanged();
		}
	}
}
