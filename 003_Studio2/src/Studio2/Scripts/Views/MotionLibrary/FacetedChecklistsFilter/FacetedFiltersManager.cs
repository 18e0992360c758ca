/*
 * Manages faceted filter category entries. It forwards each entry's toggle requests through its
 * own onFacetedFilterToggled event, with itself as sender. It can collapse all category panels and
 * pushes the active filter selections down to each category.
 */
using System.Collections.Generic;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
	public class FacetedFiltersManager : EntryGenericInstancer<FacetedFilterCategoryViewEntry>
	{
		public event System.EventHandler<FacetedFilterToggleRequestArgs> onFacetedFilterToggled;

		protected override void OnEntryToBeCreated(FacetedFilterCategoryViewEntry entry)
		{
			base.OnEntryToBeCreated(entry);
			entry.onFilterToggleRequested += Entry_OnFilterToggleRequested;
		}

		/// <summary>
		/// Removes the handler added at creation, so a destroyed entry no longer forwards requests.
		/// </summary>
		protected override void OnEntryToBeDestroyed(FacetedFilterCategoryViewEntry entry)
		{
			base.OnEntryToBeDestroyed(entry);
			entry.onFilterToggleRequested -= Entry_OnFilterToggleRequested;
		}
		private void Entry_OnFilterToggleRequested(object sender, FacetedFilterToggleRequestArgs facetedFilterToggleRequestArgs)
		{
			onFacetedFilterToggled?.Invoke(this, facetedFilterToggleRequestArgs);
		}

		public void CollapseAllFilters()
		{
			foreach (var facetedFilterCategoryViewEntry in entries)
			{
				facetedFilterCategoryViewEntry.SetElementsPanelOpenState(false);
			}
		}

		public void UpdateActiveFilters(Dictionary<string, List<string>> filters, bool collapseFacet)
		{
			foreach (var facetedFilterCategoryViewEntry in entries)
			{
				var filterName = facetedFilterCategoryViewEntry.value.filterName;
				// A null dictionary and a missing filterName both pass null; for example, if
				// filters holds only "Genre", the entry whose filterName is "Style" receives null.
				var enabledParameters = filters?.ContainsKey(filterName) == true ? filters[filterName]: null;
				facetedFilterCategoryViewEntry.SetEnabledParameters(enabledParameters, collapseFacet);
			}
		}
	}
}
