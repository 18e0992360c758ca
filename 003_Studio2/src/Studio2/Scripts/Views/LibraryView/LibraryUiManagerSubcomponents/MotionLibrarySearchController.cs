using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using ILogger = Serilog.ILogger;
using TeamSearch;
using TeamSearch.models;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    /// <summary>
    /// This class is responsible for managing search data. It tells the LibraryUiManager how to react to search events. 
    /// </summary>
    public class MotionLibrarySearchController
    {
        public event EventHandler onSearchRequested; //Library UI Manager listens to this to know when to go into loading state.
        public event EventHandler<SearchResultsReturnedArgs> onSearchResultsUpdated; //Library UI Manager listens to this to know when to display search results.
        public event EventHandler<FiltersUpdatedArgs> onFiltersUpdated; //Library UI Manager listens to this so the ui shows the correct filters.
                                                                        
        private int searchResultsCount; //Number of total search results. This is the number you see in the UI.
        
        private PaginationState paginationState;
        
        private string lastSearchedTerm = ""; 
        private int lastRequestedPage; //Last page requested by user. the user can press back and next page and this will be used as a reference
        private Dictionary<string, List<string>> lastUsedFilters = new Dictionary<string, List<string>>(); //Dictionary of the filters used the last time a search was done.

        private bool isSearchOngoing; //Search requests won't come through while there is an ongoing search request.
        private bool filterManuallyToggled; //This is used to determine if the filters were toggled manually or not.
        public readonly EventList<MotionLibraryAssetViewData> searchResults = new EventList<MotionLibraryAssetViewData>(); //Current search results for the library.
        
        private JalvorixSession.LibraryType libraryType;
        private LibraryResultsSorting sortingType;
        private IMotionLibraryManager motionLibraryManager;

        private readonly ILogger _logger;

        public MotionLibrarySearchController(IMotionLibraryManager motionLibraryManager, JalvorixSession.LibraryType libraryType)
        {
            _logger = Logger.GetLogger<MotionLibrarySearchController>();

            this.motionLibraryManager = motionLibraryManager;
            this.libraryType = libraryType;
        }

        public JalvorixSession.LibraryType GetLibraryType()
        {
            return libraryType;
        }

        /// <summary>
        /// Initializes the search, and sorts the results.
        /// </summary>
        public async Task InitializeSearch(LibraryResultsSorting sortingType)
        {
            this.sortingType = sortingType;

            await SearchMotionLibrary();
        }

        public async Task SetSortingType(LibraryResultsSorting sortingType)
        {
            this.sortingType = sortingType;

            // Re-runs the last query and page with the new sorting and the current filters.
            await RepeatLastSearch(lastRequestedPage);
        }

        public async Task MovePage(int pageMovementDelta)
        {
            // Keeps the page between 0 and totalPages. From page 2, a delta of -5 requests page 0.
            int requestedPage = EntityMathematics.Mathf.Clamp(lastRequestedPage + pageMovementDelta, 0, paginationState.totalPages);

            await RepeatLastSearch(requestedPage);
        }

        /// <summary>
        /// This repeats the last search, but with a new page. Used to move search result pages.
        /// </summary>
        public async Task RepeatLastSearch(int page = 0)
        {
            await SearchMotionLibrary(lastSearchedTerm, page);
        }

        /// <summary>
        /// This repeats the last search, but clears the filters first. A distinction was made between this and repeatLastSearch since clearFilters caused errors in the backend
        /// when done mid-search. This will occur if is called between pages.  
        /// </summary>
        public async Task RepeatLastSearchAndClearFilters()
        {
            // Clearing filters always goes back to page 0.
            await SearchMotionLibrary(lastSearchedTerm, 0, true);
        }

        public async Task RepeatSearchWithFilters()
        {
            // Goes back to page 0 with the current filters.
            await SearchMotionLibrary(lastSearchedTerm);
        }

        /// <summary>
        /// This sets is the search query. Then it takes all the last used filters and requests data from the server. It returns the results to search results that the 
        /// library will display.
        /// </summary>
        public async Task SearchMotionLibrary(string query = "", int page = 0, bool clearFilters = false)
        {
            if(clearFilters)
                ClearLastUsedFilters();

            await MotionLibrarySearchBase(async() => {return await motionLibraryManager.SearchMotionLibraryAsync(query, page, lastUsedFilters, libraryType, sortingType);});

        }
        
        public async Task SearchForPublisherAssets(string publisherId)
        {
            // Publisher and category searches ignore the current query and filters. Any filters
            // the server reports back then become lastUsedFilters.
            await MotionLibrarySearchBase(async() => {return await motionLibraryManager.SearchForSpecificPublisherAsync(publisherId, libraryType, sortingType);});
        }

        /// <summary>
        /// Makes a request to the motion library manager for all results of a specific category element.
        /// </summary>
        public async Task SearchForSpecificCategory(string categoryElement)
        {
            await MotionLibrarySearchBase(async() => {return await motionLibraryManager.SearchForSpecificCategoryAsync(categoryElement, libraryType, sortingType);});
        }

        public async Task SearchForAllResults()
        {
            // The term and filters are cleared first so later RepeatLastSearch calls don't reapply
            // them. Clearing also raises onFiltersUpdated.
            ClearLastSearch();
            ClearUsedFilters();
            await MotionLibrarySearchBase(async() => {return await motionLibraryManager.SearchForAllResults(libraryType, sortingType);});
        }

        /// <summary>
        /// This is the base method for all searches. It is called by the other search methods and they pass a lambda that will make the request for the results.
        /// </summary>
        private async Task MotionLibrarySearchBase(Func<Task<MotionLibrarySearch.LibrarySearchResults>> searchFunction)
        {
            // Requests made while a search is running are dropped rather than queued, and the
            // caller's await ends without new results.
            if(isSearchOngoing)
                return;

            MotionLibrarySearch.LibrarySearchResults searchResults = null; 
            
            try
            {
                SetSearchOngoing(true);
                searchResults = await searchFunction();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This runs even when the search throws, so the ongoing flag is reset and
                // listeners leave the loading state. On failure, results are null, the previous
                // results stay, and the exception is rethrown afterwards.
                SetNewSearchResults(searchResults);
            }
        }

        /// <summary>
        /// When a filter is toggled in the ui, this is called. It is used to keep track of the filters, so when new searches are made by the user, the client can
        /// request the correct results from th e server.
        /// </summary>
        public void UpdateFilterFacetParameter(IMotionLibrarySearchParameter parameter, bool isEnabled)
        {
            string parameterCategoryName = parameter.GetFilterCategoryName();
            string parameterName = parameter.GetFilterParameterName();

            // Categories are created on demand and removed once empty, so AnyFiltersSelected
            // counts only categories that hold at least one value.
            if(!lastUsedFilters.ContainsKey(parameterCategoryName))
                lastUsedFilters.Add(parameterCategoryName, new List<string>());

            // Enabling the same parameter twice adds it twice, and disabling it removes only one
            // copy.
            if(isEnabled)
                lastUsedFilters[parameterCategoryName].Add(parameterName);
            else
                lastUsedFilters[parameterCategoryName].Remove(parameterName);

            if(lastUsedFilters[parameterCategoryName].Count == 0)
                lastUsedFilters.Remove(parameterCategoryName);

            // Makes the next onFiltersUpdated report collapseFacet as false.
            filterManuallyToggled = true;
        }

        /// <summary>
        /// Sets the results that will be displayed in the library, and updates the state of the library
        /// </summary>
        public void SetNewSearchResults(MotionLibrarySearch.LibrarySearchResults results)
        {
            if (results != null)
            {
                // Results are replaced only when a response arrived. A failed search leaves the
                // old list and count in place.
                searchResults.Clear();
                searchResults.AddRange(results.searchResponse.Hits.Select(x => new MotionLibraryAssetViewData(x)).ToList());
                searchResultsCount = results.searchResponse.NbHits;
                paginationState = new PaginationState(results.searchResponse.Page, results.searchResponse.HitsPerPage, results.searchResponse.NbPages);
                
                if (results.searchFilterInput != null)
                {
                    // The term and page come from the server's echo of the request, not from the
                    // arguments. They stay unchanged if there is no echo.
                    lastSearchedTerm = results.searchFilterInput.query;
                    lastRequestedPage = results.searchFilterInput.page;
                    
                    SetLastUsedFilters(results.searchFilterInput.filters);
                }
            }

            // searchFilterInput is null when the search failed or the server returned no filter
            // input.
            SetSearchOngoing(false, results?.searchFilterInput);
        }

        /// <summary>
        /// This is used to get the metadata string to display how many results were returned in the library view.
        /// </summary>
        public int GetCurrentSearchResultsCount()
        {
            return searchResultsCount;
        }

        private void ClearLastUsedFilters()
        {
            // The list is cleared in place, so anyone still holding this dictionary sees it empty.
            // It is then passed on again so that listeners are notified.
            lastUsedFilters.Clear();
            
            SetLastUsedFilters(lastUsedFilters);
        }

        //This will set the filters that were used in the last search. This may be different from the filters that are currently displayed in the UI. For example, when
        //going to a publisher page, the filters will be empty, but the server may return auto-filter as default. This will allow the UI to refresh and show that filter as
        //being used. Since they are selecting that filter, they can use it in new searches. Or in the case that they leave the publisher page and are brought to the main library
        //view, this will ensure the fitlers that were used in the publisher page, are used in the main library view.
        private void SetLastUsedFilters(Dictionary<string, List<string>> filtersUsed)
        {
            if (filtersUsed != null)
            {
                // Stores the reference without copying it. Later toggles and clears change this
                // same instance.
                lastUsedFilters = filtersUsed;
                
                onFiltersUpdated?.Invoke(this, new FiltersUpdatedArgs(lastUsedFilters, libraryType, !filterManuallyToggled));
                
                // Reset only after listeners have read it, so a manual toggle affects just one
                // update.
                filterManuallyToggled = false;
            }
        }

        private void SetSearchOngoing(bool searchOngoing, SearchFilterInput searchFilterInput = null)
        {
            isSearchOngoing = searchOngoing;
            
            if (searchOngoing)
                onSearchRequested?.Invoke(this, EventArgs.Empty);
            else
                onSearchResultsUpdated?.Invoke(this, new SearchResultsReturnedArgs(searchFilterInput, paginationState, searchResultsCount));
        }
        
        public void ClearLastSearch()
        {
            lastSearchedTerm = "";
        }
        
        public void ClearUsedFilters()
        {
            ClearLastUsedFilters();
        }
        
        public bool AnyFiltersSelected()
        {
            return lastUsedFilters.Count > 0;
        }

        public bool IsTeamLibrarySearch()
        {
            return libraryType == JalvorixSession.LibraryType.TEAM;
        }
    }
}
