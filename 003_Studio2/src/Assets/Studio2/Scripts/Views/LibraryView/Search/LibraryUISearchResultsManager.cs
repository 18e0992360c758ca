/*
 * Runs a library search results screen by connecting the search bar, faceted filters, pagination
 * and sorting widgets to a shared MotionLibrarySearchController. Widget events turn into calls on
 * that controller. The controller's events come back to refresh the title, the search bar text,
 * the pagination and the IsSearchOngoing flag. The tile manager shows SearchResults, which is
 * linked to the controller's own results list. Initialize binds a controller and starts its search
 * only on the first call. The chosen sort order is saved per dashboard panel in player prefs and
 * read back whenever a search sorting value is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.DashboardView.UI;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter;
using TeamSearch;
using TeamSearch.models;
using UnityEngine;
using UnityEngine.UI;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Serilog;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Views.LibraryView.Search
{
    public class LibraryUISearchResultsManager : SerializedPropertyBase, IHasTilesManager
    {
        public event EventHandler<SearchBarEventArgs> onTextSearchRequested;
        public event EventHandler onGoBack;

        /// <summary>
        /// This is also true before Initialize binds a controller, because SearchResultsCount falls
        /// back to 0 then.
        /// </summary>
        public bool IsZeroResultsSearch => SearchResultsCount == 0;
        public bool AnyFiltersSelected => _librarySearchController != null && _librarySearchController.AnyFiltersSelected();
        public bool IsTeamLibrarySearch => _librarySearchController != null && _librarySearchController.IsTeamLibrarySearch();
        public int SearchResultsCount => _librarySearchController == null ? 0 : _librarySearchController.GetCurrentSearchResultsCount();
        public string AvailableAssetsCount => UiUtilities.SingularPluralCountText(SearchResultsCount, "asset");
        public string SearchTerm { get; private set; }
        /// <summary>
        /// Both no-results strings depend on IsTeamLibrarySearch, so an empty team library gets a
        /// purchase hint instead of advice about filters.
        /// </summary>
        public string NoResultsTitle => IsTeamLibrarySearch ? "Your team doesn't have any assets yet" : "No results found matching your search.";
        public string NoResultsDescription => IsTeamLibrarySearch ? "Purchase assets in Motion Library to get started" : "Try using fewer filters and/or another text search.";

        /// <summary>
        /// Starts true so the screen counts as busy until the first onSearchResultsUpdated sets it
        /// to false.
        /// </summary>
        public bool IsSearchOngoing { get; private set; } = true;

        [SerializeField] private Studio2.Scripts.Views.LibraryView.TileManagement.MotionLibraryTilesManager searchResultsTileManager;
        [SerializeField] private MotionLibrarySearchBarUiController searchBarController;
        [SerializeField] private FacetedFiltersManager facetedFiltersManager;
        [SerializeField] private Studio2.Scripts.Views.MotionLibrary.Pagination.PaginationController paginationController;
        [SerializeField] private ScrollRect resultsScrollRect;
        [SerializeField] private SortingController _sortingController;

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        protected IMotionLibraryManager motionLibraryManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected IStudioMixPanelTrackingManager MixPanelTrackingManager;

        /// <summary>
        /// Bound to facetedFiltersManager in Awake and refilled on each Initialize.
        /// </summary>
        private readonly EventList<FacetedFilter> MotionLibrarySearchFacets = new EventList<FacetedFilter>();
        /// <summary>
        /// Bound to the tile manager in Awake and linked to the controller's searchResults in
        /// Initialize, so the tiles follow the controller's results.
        /// </summary>
        private readonly LinkedEventList<MotionLibraryAssetViewData> SearchResults = new LinkedEventList<MotionLibraryAssetViewData>();

        private MotionLibrarySearchController _librarySearchController;
        private LibraryType _libraryType;
        private DashboardPanelsEnum _dashboardPanel;

        private ILogger _logger;

        /// <summary>
        /// Binds both lists as data sources and subscribes to the events of the four child widgets;
        /// OnDestroy removes the same handlers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<LibraryUISearchResultsManager>().WithUnityContext(this);
            searchResultsTileManager.SetDataSource(SearchResults);
            facetedFiltersManager.SetDataSource(MotionLibrarySearchFacets);
            searchBarController.onSearchRequested += SearchBarController_onSearchRequested;
            facetedFiltersManager.onFacetedFilterToggled += FacetedFiltersManager_onFacetedFilterToggled;
            paginationController.onPageMoveRequest += PaginationController_onPageMoveRequest;
            _sortingController.onSortingOptionChanged += SortingController_onSortingOptionChanged;
        }

        private void OnDestroy()
        {
            searchBarController.onSearchRequested -= SearchBarController_onSearchRequested;
            facetedFiltersManager.onFacetedFilterToggled -= FacetedFiltersManager_onFacetedFilterToggled;
            paginationController.onPageMoveRequest -= PaginationController_onPageMoveRequest;
            _sortingController.onSortingOptionChanged -= SortingController_onSortingOptionChanged;

            // The controller is set only by Initialize, so it can still be null if the object is
            // destroyed before that.
            if (_librarySearchController != null)
            {
                _librarySearchController.onSearchRequested -= LibrarySearchController_onSearchRequested;
                _librarySearchController.onSearchResultsUpdated -= LibrarySearchController_onSearchResultsUpdated;
                _librarySearchController.onFiltersUpdated -= LibrarySearchController_onFiltersUpdated;
            }
        }

        public async Task Initialize(LibraryType libraryType, MotionLibrarySearchController librarySearchController)
        {
            _libraryType = libraryType;
            _dashboardPanel = LibraryUiManager.LibraryTypeToDashboardPanel(_libraryType);
            // Restores the sort option saved for this panel and offers only created date, price
            // and name as choices.
            _sortingController.Initialize(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_dashboardPanel), new List<SortingTypes> { SortingTypes.ByCreatedDate, SortingTypes.ByPrice, SortingTypes.ByName });

            // Later calls keep the first controller even if a different one is passed, but they
            // still rebuild the facet list below.
            if (_librarySearchController == null)
            {
                _librarySearchController = librarySearchController;
                SearchResults.LinkTo(_librarySearchController.searchResults);
                librarySearchController.onSearchRequested += LibrarySearchController_onSearchRequested;
                librarySearchController.onSearchResultsUpdated += LibrarySearchController_onSearchResultsUpdated;
                librarySearchController.onFiltersUpdated += LibrarySearchController_onFiltersUpdated;
                // The first search uses the sort order stored for this panel, read through
                // GetSearchSorting.
                await librarySearchController.InitializeSearch(GetSearchSorting());
            }

            // Clearing first stops repeated Initialize calls from adding duplicate facets.
            MotionLibrarySearchFacets.Clear();
            foreach (var filterCategoryName in motionLibraryManager.GetSearchFacets().Keys)
            {
                // Adds one FacetedFilter per category key, holding that key's entry from
                // GetSearchFacets.
                MotionLibrarySearchFacets.Add(new FacetedFilter(filterCategoryName, motionLibraryManager.GetSearchFacets()[filterCategoryName]));
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Text searches are only forwarded through onTextSearchRequested; this class does not run
        /// them itself.
        /// </summary>
        private void SearchBarController_onSearchRequested(object sender, SearchBarEventArgs args)
        {
            onTextSearchRequested?.Invoke(sender, args);
        }

        /// <summary>
        /// The facet parameter is changed before the try block. Only a failure in the repeated
        /// search or in tracking reaches the error popup, and tracking runs only after the search
        /// completes.
        /// </summary>
        private async void FacetedFiltersManager_onFacetedFilterToggled(object sender, FacetedFilterToggleRequestArgs args)
        {
            _librarySearchController.UpdateFilterFacetParameter(args.motionLibraryFacetParameter, args.isEnabled);
            try
            {
                await _librarySearchController.RepeatSearchWithFilters();
                MixPanelTrackingManager.TrackLibrarySearchFilterToggled(args.isEnabled, args.motionLibraryFacetParameter.GetFilterCategoryName(),
                    args.filterViewElement.FilterName, _libraryType);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_FACETED_FILTER_TOGGLE_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Scrolling and tracking happen only after MovePage completes, so the view resets on the
        /// newly loaded page.
        /// </summary>
        private async void PaginationController_onPageMoveRequest(object sender, int pageDelta)
        {
            await _librarySearchController.MovePage(pageDelta);
            ScrollToTop();
            MixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.SEARCH_PAGE_CHANGED);
        }

        private async void SortingController_onSortingOptionChanged(object sender, SortingOption sortingOption)
        {
            // The option must be saved first, because GetSearchSorting reads it back from player
            // prefs; in the other order the search would use the previous sort.
            StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.SaveSortingOption(_dashboardPanel, sortingOption);
            try
            {
                await _librarySearchController.SetSortingType(GetSearchSorting());
                MixPanelTrackingManager.TrackDashboardSortingChanged(_dashboardPanel, sortingOption);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_SEARCH_FAILED, e);
            }
        }

        private void LibrarySearchController_onSearchRequested(object sender, EventArgs e)
        {
            SetIsSearchOngoing(true);
        }

        /// <summary>
        /// A null searchInput gives the generic title and an empty search bar. Pagination is
        /// updated only when the controller sends a state.
        /// </summary>
        private void LibrarySearchController_onSearchResultsUpdated(object sender, SearchResultsReturnedArgs args)
        {
            UpdateSearchResultsTitle(args.searchInput);
            searchBarController.SetSearchBarText(args.searchInput?.query ?? "");
            
            if (args.paginationState != null)
            {
                paginationController.UpdatePaginationState(args.paginationState, args.resultsCount);
            }
            
            ScrollToTop();
            SetIsSearchOngoing(false);
        }

        private void LibrarySearchController_onFiltersUpdated(object sender, FiltersUpdatedArgs args)
        {
            // Filter updates tagged with a different library type are ignored.
            if (args.libraryType == _libraryType)
            {
                facetedFiltersManager.UpdateActiveFilters(args.filters, args.collapseFacet);
            }
        }

        public MotionLibraryTilesManager GetTilesManager()
        {
            return searchResultsTileManager;
        }

        public void ResetSearchText()
        {
            searchBarController.ResetSearchText();
        }

        public void ScrollToTop()
        {
            // Queued with AsyncThread.RunOnMainThread because callers reach this after awaits. In
            // a ScrollRect, a verticalNormalizedPosition of 1 is the top.
            AsyncThread.RunOnMainThread(() => resultsScrollRect.verticalNormalizedPosition = 1f);
        }

        private void SetIsSearchOngoing(bool isSearchOngoing)
        {
            IsSearchOngoing = isSearchOngoing;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Picks the title in this order: the query in quotes, then a single filter with a single
        /// value, then "Search results". For example, query "run" gives "\"run\"". With no query
        /// and a single key holding one value, the title is "Nice category: display name " if the
        /// manager resolves the parameter, or the raw value if it does not.
        /// </summary>
        private void UpdateSearchResultsTitle(SearchFilterInput searchFilterInput)
        {
            SearchTerm = "Search results";
            if (searchFilterInput == null)
                return;

            if (!string.IsNullOrWhiteSpace(searchFilterInput.query))
            {
                SearchTerm = $"\"{searchFilterInput.query}\"";
                return;
            }

            // The null-conditional makes a null filters collection fail this check, so the title
            // stays "Search results".
            if (searchFilterInput.filters?.Count == 1)
            {
                var filter = searchFilterInput.filters.ElementAt(0);
                if (filter.Value.Count == 1)
                {
                    var motionLibraryFacetParameter = motionLibraryManager.GetSearchParameter(filter.Key, filter.Value[0]);
                    var filterCategoryName = motionLibraryFacetParameter?.GetFilterCategoryName() ?? "";
                    // Uses the raw category name when filterNameToNiceName has no entry for it; an
                    // unresolved parameter gives an empty category.
                    var niceFilterName = FacetedFilter.filterNameToNiceName.ContainsKey(filterCategoryName) ? FacetedFilter.filterNameToNiceName[filterCategoryName] : filterCategoryName;
                    SearchTerm = motionLibraryFacetParameter != null ? $"{niceFilterName}: {motionLibraryFacetParameter.GetFilterParameterDisplayName()} " : filter.Value[0];
                }
            }
        }

        /// <summary>
        /// Maps the saved option to a search sorting value, where IsDescending picks the direction.
        /// For example, ByPrice with IsDescending false gives PRICE_ASC. Any other sorting type
        /// falls back to name order.
        /// </summary>
        private LibraryResultsSorting GetSearchSorting()
        {
            var sortingOption = StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_dashboardPanel);
            switch (sortingOption.SortingType)
            {
                case SortingTypes.ByCreatedDate:
                    return sortingOption.IsDescending ? LibraryResultsSorting.NEW_FIRST : LibraryResultsSorting.OLD_FIRST;
                case SortingTypes.ByName:
                    return sortingOption.IsDescending ? LibraryResultsSorting.NAME_DESC : LibraryResultsSorting.NAME_ASC;
                case SortingTypes.ByPrice:
                    return sortingOption.IsDescending ? LibraryResultsSorting.PRICE_DESC : LibraryResultsSorting.PRICE_ASC;
            }

            return sortingOption.IsDescending ? LibraryResultsSorting.NAME_DESC : LibraryResultsSorting.NAME_ASC;
        }

        public void GoToMotionLibrary()
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.MotionLibrary);
        }

        /// <summary>
        /// Filter groups are collapsed only after the repeated search without filters finishes.
        /// </summary>
        public async void ClearAllFilters()
        {
            await _librarySearchController.RepeatLastSearchAndClearFilters();
            ScrollToTop();
            facetedFiltersManager.CollapseAllFilters();
        }

        public void GoBack()
        {
            onGoBack?.Invoke(this, EventArgs.Empty);
        }
    }
}
