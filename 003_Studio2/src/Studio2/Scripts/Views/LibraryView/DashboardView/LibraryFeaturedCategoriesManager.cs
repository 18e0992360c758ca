/*
 * Shows a fixed set of featured motion library categories as tiles. InitializeFeaturedCategories
 * reads the categories facet from the injected motion library manager, keeps only the entries
 * named in featuredCategories, and fills the categories event list that Awake bound as the data
 * source. A viewport limiter asks for a re-filter whenever the number of visible children changes.
 * Tile selections are re-raised as onCategoryTileClicked with the category's filter parameter
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using JalvorixSession;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.Views.LibraryView.DashboardView
{
	public class LibraryFeaturedCategoriesManager : EntryGenericInstancer<LibraryFeaturedCategoryEntry>
	{
		private readonly EventList<IMotionLibrarySearchParameter> categories = new EventList<IMotionLibrarySearchParameter>();
		/// <summary>
		/// Matched exactly against GetFilterParameterName, so spelling and case must agree; tiles
		/// keep the facet's order, not the order of this list.
		/// </summary>
		private readonly List<string> featuredCategories = new List<string>() {"Action","Adventure","Everyday life","Combat","Dance","Sport"};
		private LimitActiveChildrenInViewport limitActiveChildren;
		public event EventHandler<string> onCategoryTileClicked;

		[StudioInject(StudioInjectionKey.IMotionLibraryManager)]
		private MotionLibraryManager motionLibraryManager;

		protected override void Awake()
		{
			base.Awake();
			SetDataSource(categories);

			// The viewport limiter is built from the filter rule, so a rule that does not
			// implement IMaxInstancedElementsRule stops the component here with an exception.
			if (FilterRule is not IMaxInstancedElementsRule maxInstancedElements)
			{
				throw new InvalidOperationException($"Filter rule is {FilterRule.GetType().Name}, expected {typeof(IMaxInstancedElementsRule)}");
			}

			limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, maxInstancedElements);
			limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (limitActiveChildren != null)
			{
				limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
				limitActiveChildren.Dispose();
			}
		}

		protected override void OnEntryToBeCreated(LibraryFeaturedCategoryEntry entry)
		{
			base.OnEntryToBeCreated(entry);
			entry.onSelected += EntryOnSelected;
		}

		protected override void OnEntryToBeDestroyed(LibraryFeaturedCategoryEntry entry)
		{
			base.OnEntryToBeDestroyed(entry);
			entry.onSelected -= EntryOnSelected;
		}

		/// <summary>
		/// Re-filters the bound list so the number of instanced tiles follows the new limit.
		/// </summary>
		private void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int e)
		{
			FilterDataSource();
		}

		private void EntryOnSelected(object sender, LibraryFeaturedCategoryEntry doubleClickedEntry)
		{
			onCategoryTileClicked?.Invoke(this, doubleClickedEntry.value.GetFilterParameterName());
		}

		public void InitializeFeaturedCategories()
		{
			// Acts as a populate-once guard, but if no facet entry matched, categories stays empty
			// and the next call queries the facet again.
			if (categories.Count > 0)
			{
				return;
			}
			
			EventList<IMotionLibrarySearchParameter> categoriesList = motionLibraryManager.GetSearchFacet(MotionLibrarySearch.CATEGORIES_FACET_NAME);

			if (categoriesList == null)
			{
				throw new NullReferenceException(nameof(categoriesList));
			}

			// For example, facet entries named "Dance", "Cooking" and "Sport" leave the tiles
			// Dance and Sport.
			List<IMotionLibrarySearchParameter> limitedFeaturedCategories = categoriesList
				.Where(x => featuredCategories.Any(y => y == x.GetFilterParameterName()))
				.ToList();

			categories.Clear();
			categories.AddRange(limitedFeaturedCategories);
		}
	}
}
