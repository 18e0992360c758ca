/*
 * One featured category tile: it shows the category's display name and its hit count as a singular
 * or plural "asset" label, and reports its own selection.
 */
using System;
using JalvorixSession;
using JalvorixSession.models;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.Views.LibraryView.DashboardView
{
	public class LibraryFeaturedCategoryEntry : DataViewEntryWithProperty<IMotionLibrarySearchParameter>
	{
		public event EventHandler<LibraryFeaturedCategoryEntry> onSelected;
		protected override string ViewName => CategoryName;

		public void OnSelected()
		{
			// Passes the tile as both sender and argument, so the manager can read its value.
			onSelected?.Invoke(this, this);
		}

		public string CategoryName => value.GetFilterParameterDisplayName();
		public string CategoryCount => UiUtilities.SingularPluralCountText(value.hits, "asset");
	}
}
