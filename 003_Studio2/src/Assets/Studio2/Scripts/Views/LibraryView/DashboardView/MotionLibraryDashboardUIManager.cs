/*
 * Runs the Motion Library dashboard: it wires up a search bar, a list of recently added tiles,
 * featured categories and publisher tiles, and turns their clicks and searches into its own
 * search-request events. Awake subscribes to the child components and links RecentlyAddedAssets to
 * the injected manager's newest assets, which feed the recently added tiles. Initialize must be
 * called afterwards with a search controller; it loads the publishers and categories, and each
 * result update from that controller writes the query back into the search bar. Publisher tiles
 * have their hero images downloaded asynchronously as they are created.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using JalvorixSession.Interfaces;
using GarmeDor.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Generics;
using JalvorixSession.models;

namespace Studio2.Scripts.Views.LibraryView.DashboardView
{
    public class MotionLibraryDashboardUIManager : SerializedPropertyBase, IHasTilesManager
    {
        [Header("Component References")]
        [SerializeField] MotionLibrarySearchBarUiController dashboardSearchBar;
        [SerializeField] MotionLibraryTilesManager recentlyAddedAssetsManager;
        [SerializeField] LibraryFeaturedCategoriesManager featuredCategoriesManager;
        [SerializeField] LibraryPublishersManager publisherTilesManager;

        /// <summary>
        /// Filled by the StudioInject attribute; Awake reads it after base.Awake, so it must be
        /// populated by that point.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMotionLibraryManager)] protected IMotionLibraryManager motionLibraryManager;
        
        /// <summary>
        /// LinkTo in Awake ties this list to motionLibraryNewestAssets before it becomes the data
        /// source of the recently added tiles manager.
        /// </summary>
        public readonly LinkedEventList<MotionLibraryAssetViewData> RecentlyAddedAssets = new LinkedEventList<MotionLibraryAssetViewData>();
        
        MotionLibrarySearchController librarySearchController;

        Serilog.ILogger _logger;
        
        public event EventHandler<SearchBarEventArgs> onTextSearchRequested;
        public event EventHandler<RmpOrganization> onPublisherSearchRequested;
        public event EventHandler<string> onCategorySearchRequested;
        
        public event EventHandler onSearchForAllResults;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<MotionLibraryDashboardUIManager>().WithUnityContext(this);

            publisherTilesManager.onPublisherTileCreated += PublisherTilesManager_OnPublisherTileCreated;
            publisherTilesManager.onPublisherTileSelected += PublisherTilesManager_OnPublisherTileSelected;
            featuredCategoriesManager.onCategoryTileClicked += FeaturedCategoriesManager_OnCategoryTileClicked;

            dashboardSearchBar.SetForceClearFilters(true);
            
            dashboardSearchBar.onSearchRequested += DashboardSearchBar_onSearchRequested;

            // Bind the assets to our UI manager
            RecentlyAddedAssets.LinkTo(motionLibraryManager.motionLibraryNewestAssets);
            recentlyAddedAssetsManager.SetDataSource(RecentlyAddedAssets);

        }

        void OnDestroy()
        {
            publisherTilesManager.onPublisherTileCreated -= PublisherTilesManager_OnPublisherTileCreated;
            publisherTilesManager.onPublisherTileSelected -= PublisherTilesManager_OnPublisherTileSelected;
            
            featuredCategoriesManager.onCategoryTileClicked -= FeaturedCategoriesManager_OnCategoryTileClicked;
            
            dashboardSearchBar.onSearchRequested -= DashboardSearchBar_onSearchRequested;

            // Unsubscribed only when Initialize has run, because that is the only place this
            // subscription is made.
            if(librarySearchController != null)
                librarySearchController.onSearchResultsUpdated -= LibrarySearchController_onSearchResultsUpdated;
        }

        /// <summary>
        /// Call once after Awake; a second call would subscribe the results handler again and
        /// repeat the publisher and category setup.
        /// </summary>
        public void Initialize(MotionLibrarySearchController librarySearchController)
        {
            this.librarySearchController = librarySearchController;
            this.librarySearchController.onSearchResultsUpdated += LibrarySearchController_onSearchResultsUpdated;
            
            publisherTilesManager.InitializePublishers();
            featuredCategoriesManager.InitializeFeaturedCategories();
        }
        
        /// <summary>
        /// This is an async void handler, so the catch is what keeps a failed download from
        /// escaping it; a failure is only logged, and the tile keeps showing its loading indicator
        /// because SetHeroImage is never reached.
        /// </summary>
        async void PublisherTilesManager_OnPublisherTileCreated(object sender, PublisherTileEntry publisherTileEntry)
        {
            try
            {
                // The tile's RmpOrganization value selects which hero image is downloaded.
                var createdImage = await MotionLibraryImageDownloadManager.GetPublisherHeroImage(publisherTileEntry.value);

                if (publisherTileEntry == null) return;

                publisherTileEntry.SetHeroImage(createdImage);

            }
            catch (Exception e)
            {
                _logger.Error(e, "Download image failed");
            }
        }

        void PublisherTilesManager_OnPublisherTileSelected(object sender, RmpOrganization organization)
        {
            onPublisherSearchRequested?.Invoke(this, organization);
        }

        void FeaturedCategoriesManager_OnCategoryTileClicked(object sender, string categoryToSearchFor)
        {
            onCategorySearchRequested?.Invoke(this, categoryToSearchFor);
        }
        
        void DashboardSearchBar_onSearchRequested(object sender, SearchBarEventArgs args)
        {
            onTextSearchRequested?.Invoke(this, args);
        }
        
        /// <summary>
        /// Writes the query of each returned search into the dashboard bar, so the bar shows the
        /// latest search.
        /// </summary>
        void LibrarySearchController_onSearchResultsUpdated(object sender, SearchResultsReturnedArgs args)
        {
            dashboardSearchBar.SetSearchBarText(args.searchInput.query);
        }
        
        public MotionLibraryTilesManager GetTilesManager()
        {
            return recentlyAddedAssetsManager;
        }
        
        public void ResetSearchText()
        {
            dashboardSearchBar.ResetSearchText(false);
        }

        public void SearchForAllResults()
        {
            // Only raises the event, with empty args; nothing else happens here.
            onSearchForAllResults?.Invoke(this, EventArgs.Empty);
        }
    }
}
