/*
 * Turns clicks on the page arrows into onPageMoveRequest events that carry a relative page step,
 * not a target page. The controller never moves CurrentPage itself: the page only changes when
 * UpdatePaginationState is called with new state, which also sets the arrows' interactable flags
 * and raises RaiseOnValueChanged.
 */
using System;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.MotionLibrary.Pagination
{
    /// <summary>The page arrows under the search results: asks for the previous or next page and shows where the user is.</summary>
    public class PaginationController : SerializedPropertyBase
    {
        [SerializeField] private Button previousPageButton;
        [SerializeField] private Button nextPageButton;

        public event EventHandler<int> onPageMoveRequest;

        public int CurrentPage { get; private set; }
        public int TotalPages { get; private set; }
        public int ResultsCount { get; private set; }
        public bool CanMoveBack => CurrentPage > 0;
        /// <summary>
        /// With no pages, TotalPages 0 and CurrentPage 0, both CanMoveBack and CanMoveForward are
        /// false.
        /// </summary>
        public bool CanMoveForward => CurrentPage < TotalPages - 1;
        /// <summary>
        /// CurrentPage is zero-based, so currentPage 2 with totalPages 5 shows "Page 3 of 5".
        /// </summary>
        public string PageText => TotalPages == 0 ? string.Empty : $"Page {CurrentPage + 1} of {TotalPages}";

        protected override void Awake()
        {
            base.Awake();
            previousPageButton?.onClick.AddListener(() => MovePage(-1));
            nextPageButton?.onClick.AddListener(() => MovePage(1));
        }

        /// <summary>Asks for the page pageDelta pages away, if there is one.</summary>
        public void MovePage(int pageDelta)
        {
            int target = CurrentPage + pageDelta;
            // Out-of-range steps are dropped: at page 4 of 5 (CurrentPage 4), a step of 1 gives
            // target 5 and no event.
            if (target < 0 || target >= TotalPages)
                return;
            // Raises the step, not the target page.
            onPageMoveRequest?.Invoke(this, pageDelta);
        }

        public void UpdatePaginationState(PaginationState paginationState, int resultsCount)
        {
            CurrentPage = paginationState.currentPage;
            TotalPages = paginationState.totalPages;
            ResultsCount = resultsCount;
            if (previousPageButton != null) previousPageButton.interactable = CanMoveBack;
            if (nextPageButton != null) nextPageButton.interactable = CanMoveForward;
            RaiseOnValueChanged();
        }
    }
}
