/*
 * Holds a snapshot of a search's paging, set once in the constructor.
 */
namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    public class PaginationState
    {
        public int currentPage { get; private set; }
        public int resultsPerPage { get; private set; }
        /// <summary>
        /// The search controller clamps page moves to between 0 and this value inclusive.
        /// </summary>
        public int totalPages { get; private set; }
        
        public PaginationState(int currentPage, int resultsPerPage, int totalPages)
        {
            this.currentPage = currentPage;
            this.resultsPerPage = resultsPerPage;
            this.totalPages = totalPages;
        }
    }
}
