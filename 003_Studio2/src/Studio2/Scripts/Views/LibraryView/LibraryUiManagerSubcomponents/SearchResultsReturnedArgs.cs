/*
 * Carries event data for a finished search: its input, its paging and the total hit count.
 */
using System;
using TeamSearch.models;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    public class SearchResultsReturnedArgs : EventArgs
    {
        /// <summary>
        /// Null when the search returned no results or no filter input.
        /// </summary>
        public readonly SearchFilterInput searchInput;
        /// <summary>
        /// If the search returned no results, this still holds the previous search's paging.
        /// </summary>
        public readonly PaginationState paginationState;
        public int resultsCount;
        
        public SearchResultsReturnedArgs(SearchFilterInput searchInput, PaginationState paginationState, int resultsCount)
        {
            this.searchInput = searchInput;
            this.paginationState = paginationState;
            this.resultsCount = resultsCount;
        }
    }
}
