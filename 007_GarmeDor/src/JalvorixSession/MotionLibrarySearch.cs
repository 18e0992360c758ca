/*
 * Holds the facet attribute names used by motion library searches, and bundles one search's
 * response with the filter input and sort order that produced it. A consumer therefore receives
 * the hits together with the query, page, filters and order they answer. The bundle is set once in
 * its constructor and has only getters.
 */
using Algolia.Search.Models.Search;
using TeamSearch;
using TeamSearch.models;

namespace JalvorixSession
{
    /// <summary>The motion library's search: the facet names, and the results of one search.</summary>
    public static class MotionLibrarySearch
    {
        public const string CATEGORIES_FACET_NAME = "categories";
        public const string SUB_CATEGORIES_FACET_NAME = "sub_categories";
        public const string PUBLISHER_FACET_NAME = "publisher";

        public class LibrarySearchResults
        {
            public SearchResponse<MotionLibraryAssetHit> searchResponse { get; }
            public SearchFilterInput searchFilterInput { get; }
            public LibraryResultsSorting sorting { get; }

            public LibrarySearchResults(SearchResponse<MotionLibraryAssetHit> searchResponse, SearchFilterInput searchFilterInput, LibraryResultsSorting sorting)
            {
                this.searchResponse = searchResponse;
                this.searchFilterInput = searchFilterInput;
                this.sorting = sorting;
            }
        }
    }
}
