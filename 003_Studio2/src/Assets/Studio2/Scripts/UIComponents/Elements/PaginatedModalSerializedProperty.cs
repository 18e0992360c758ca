/*
 * PaginatedModalPage holds the inspector-set content of one page, and PaginatedModal steps through
 * an array of such pages in a popup panel. Awake checks every page and logs an error for each
 * invalid one, but those pages are still shown. Opening the panel needs at least one page: it
 * loads the first page and tracks the show. NextPage and PrevPage move by one with a bounds check
 * and track the change. The bindings are read from the current page and index, and LoadPage
 * refreshes them.
 */
using System;
using Assets.Studio2.Scripts.UI;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Entities.Abstractions.Helper;
using Entities.Extensions;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    [Serializable]
    public class PaginatedModalPage
    {
        public string MixpanelName;
        public string SuperText;
        public string TitleText;

        [TextArea(5, 20)]
        public string BodyText;

        public Sprite Image;

        public bool HasButton;
        public string ButtonText;
        public bool IsPrimaryButton = true;

        /// <summary>
        /// The button URL comes from this help article unless it is None, in which case
        /// _customButtonUrl is used.
        /// </summary>
        [SerializeField]
        private HelpArticles _helpArticleUrl;

        [SerializeField]
        private string _customButtonUrl;

        /// <summary>
        /// Checks run in order and the first failure's reason is returned. The button and URL
        /// checks apply only when HasButton is true.
        /// </summary>
        public bool IsPageSetupValid(out string invalidReason)
        {
            invalidReason = null;

            if (string.IsNullOrWhiteSpace(MixpanelName))
            {
                invalidReason = "Mixpanel event name not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(TitleText))
            {
                invalidReason = "Title text  not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(SuperText))
            {
                invalidReason = "Super text  not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(BodyText))
            {
                invalidReason = "Body text  not set";
                return false;
            }

            if (Image == null)
            {
                invalidReason = "Image  not set";
                return false;
            }

            if (HasButton)
            {
                if (string.IsNullOrWhiteSpace(ButtonText))
                {
                    invalidReason = "Button text not set";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(GetUrl()))
                {
                    invalidReason = "Url is not set";
                    return false;
                }

                // Rejected even though GetUrl would pick the help article, so that only one source
                // is configured.
                if (!string.IsNullOrWhiteSpace(_customButtonUrl) && _helpArticleUrl != HelpArticles.None)
                {
                    invalidReason = "Both Custom Url and Help Article Url is set - only set one.";
                    return false;
                }

                if (!UiUtilities.IsValidUrl(GetUrl()))
                {
                    invalidReason = "Url invalid";
                    return false;
                }
            }

            return true;
        }

        public string GetUrl()
        {
            // A help article other than None wins. Otherwise the custom URL is returned as is, and
            // it may be null or blank.
            return _helpArticleUrl == HelpArticles.None ? _customButtonUrl : _helpArticleUrl.GetDescription();
        }
    }

    public class PaginatedModal : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private FloatingPanelIdentity _identity = FloatingPanelIdentity.PAGINATED_MODAL_BASE;
        public override FloatingPanelIdentity Identity => _identity;
        [SerializeField] private PaginatedModalPage[] _pages;

        private int _currentPageNumber;
        private PaginatedModalPage _currentPage;
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly global::Studio2.Scripts.Managers.IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<PaginatedModal>();
           
            
            foreach (var page in _pages)
            {
                if (!page.IsPageSetupValid(out string invalidReason))
                {
                    _logger.Error($"[PaginatedModal] Page {page.MixpanelName} does not have a valid setup: {invalidReason}");
                }
            }
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            // Throws rather than showing an empty modal.
            if (_pages == null || _pages.Length == 0)
            {
                throw new InvalidOperationException("No page content defined for modal");
            }

            // Each opening starts again at the first page.
            LoadPage(0);

            _mixPanelTrackingManager.TrackPaginatedModalShown(Identity, _currentPage);
        }

        /// <summary>
        /// No bounds check here: OnPanelOpen passes 0 after checking the array, and ChangePage
        /// checks before calling.
        /// </summary>
        private void LoadPage(int pageNumber)
        {
            _currentPageNumber = pageNumber;
            _currentPage = _pages[_currentPageNumber];
            RaiseOnValueChanged();
        }

        private void ChangePage(int change)
        {
            var oldPageNumber = _currentPageNumber;
            var newPageNumber = _currentPageNumber + change; 
            // With 3 pages and index 2, a change of +1 gives 3, which throws. The index stays 2
            // and nothing is tracked.
            if (newPageNumber >= _pages.Length || newPageNumber < 0)
            {
                throw new InvalidOperationException($"Page number {newPageNumber} does not exist");
            }

            LoadPage(newPageNumber);
            
            // Tracked after loading, with the old and new page indices.
            _mixPanelTrackingManager.TrackPaginatedModalPageChanged(Identity, _currentPage, oldPageNumber, _currentPageNumber);
        }


        #region Properties and Bindings

        /// <summary>
        /// False before any page has loaded, because _currentPage is still null.
        /// </summary>
        public bool HasButton => _currentPage?.HasButton ?? false;

        public bool ShowPrimaryButton => HasButton && _currentPage.IsPrimaryButton;
        public bool ShowSecondaryButton => HasButton && !_currentPage.IsPrimaryButton;

        public bool HasPrevPage => _currentPageNumber > 0;
        public bool HasNextPage => _currentPageNumber < _pages.Length - 1;

        public string SuperText => _currentPage?.SuperText;
        public string TitleText => _currentPage?.TitleText;
        public string BodyText => _currentPage?.BodyText;
        public string ButtonText => _currentPage?.ButtonText;

        /// <summary>
        /// One-based for display, for example index 0 of 3 pages shows "1/3".
        /// </summary>
        public string PaginationText => $"{_currentPageNumber + 1}/{_pages.Length}";

        public Sprite Image => _currentPage?.Image;

        public void OnButtonClicked()
        {
            // Opens whatever GetUrl returns. The URL is not validated again here.
            Views.SceneView.UI.UrlHyperlink.OpenUrl(_currentPage.GetUrl());
            
            _mixPanelTrackingManager.TrackPaginatedModalButtonClicked(Identity, _currentPage);
        }

        public void NextPage()
        {
            ChangePage(1);
        }

        public void PrevPage()
        {
            ChangePage(-1);
        }

        

        #endregion Properties and Bindings
    }
}
