/*
 * Runs one library screen, with subclasses supplying which library it shows and where the current
 * view is stored. Awake wires the keyboard back shortcuts, the team and dashboard-panel changes,
 * the search page, every tile manager and the fullscreen page to handlers here. Library data loads
 * lazily the first time this library's dashboard panel is selected, and a team change marks it for
 * reload. All navigation goes through SetActiveScreenType, which records left screens in
 * screenHistory, and GoBack pops that history. Hover previews, cart toggling and FBX downloads are
 * handled here, with any failure shown as an error popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UserRatingView;
using EntityTypes.MotionLibrary;
using Entities.Abstractions.Generics;
using Jalvorix;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor.models;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.LibraryView.FullScreenView;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.LibraryView.AssetVisualisation;
using Studio2.Scripts.Views.LibraryView.LibraryAssetEntry;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;
using Entities.Abstractions.Helper;

namespace Studio2.Scripts.Views.LibraryView
{
    /// <summary>
    /// Manages the UI of the library screen.
    /// - Manages the user flow of the library screen. (E.g. if there are no results to show, it shows the empty
    /// search state)
    /// - Handles opening and closing the fullscreen preview of assets.
    /// - Also handles details upates for assets.
    /// </summary>
    public abstract class LibraryUiManager : SerializedPropertyBase
    {
        /// <summary>
        /// The three screens a library can show; subclasses hold the current one through
        /// GetCurrentPanelView and SetPanelView.
        /// </summary>
        public enum LibraryViews
        {
            MotionLibraryDashboard,
            SearchResults,
            FullScreenPreview,
        }

        /// <summary>
        /// Integer form of the current view using default enum numbering: dashboard 0, search
        /// results 1, fullscreen preview 2.
        /// </summary>
        public int selectedLibraryPanelInt => (int)GetCurrentPanelView();

        /// <summary>
        /// True when GoBack will pop a recorded screen instead of falling back to the initial view.
        /// </summary>
        public bool HasPreviousScreens => screenHistory.Count > 0;

        public const float MAX_MOLIB_TILE_PREVIEW_DURATION = 5;

        /// <summary>
        /// Both taken from singletons in Awake; the tiles renderer plays hover previews on tiles,
        /// the fullscreen renderer is handed to the fullscreen controller during initialization.
        /// </summary>
        protected LibraryTilesPreviewRenderer tilesPreviewRenderer;
        protected LibraryFullscreenPreviewRenderer fullscreenPreviewRenderer;
        
        [Header("Sub-page references")]
        [SerializeField] protected LibraryUISearchResultsManager searchResultsManager;
        [SerializeField] protected MotionLibraryUiFullscreenViewController fullscreenViewController;

        /// <summary>
        /// Built in Awake for this library type, passed to the search results manager during
        /// initialization and used by every search method below.
        /// </summary>
        protected MotionLibrarySearchController librarySearchController;

        /// <summary>
        /// Awake dereferences these injected services, so they must already be set when Awake runs.
        /// </summary>
        [StudioInject(StudioInjectionKey.TeamAPI)] protected readonly ITeamAPI TeamAPI;
        [StudioInject(StudioInjectionKey.IMotionLibraryManager)] protected readonly IMotionLibraryManager MotionLibraryManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;

        protected List<MotionLibraryTilesManager> tileManagers = new();
        /// <summary>
        /// Stack of previously shown screens, newest last; SetActiveScreenType pushes and
        /// GetPreviousScreen pops, and a view is never added twice, so it holds at most three
        /// entries.
        /// </summary>
        protected EventList<LibraryViews> screenHistory = new EventList<LibraryViews>();

        /// <summary>
        /// Set before loading starts and cleared on load failure or team change, so the next
        /// selection of this panel loads again.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// These are cached, so they have to exist when the preview is stopping.
        /// </summary>
        private MotionLibraryTilesManager _currentlyHoveringTileManager;
        /// <summary>
        /// Set together with the manager above on hover start and cleared together on hover stop;
        /// if either is null no preview is tracked.
        /// </summary>
        private TilePreviewArgs _currentlyHoveringTilePreviewArgs;

        /// <summary>
        /// Created in Awake and tied to this Unity object as log context.
        /// </summary>
        private Serilog.ILogger _logger;

        /// <summary>
        /// Subclasses bind the manager to one library: the type filters dashboard panel events and
        /// scopes searches, and the view methods own where the current screen is kept.
        /// </summary>
        protected abstract LibraryType GetLibraryType();
        protected abstract LibraryViews GetInitialPanelView();
        protected abstract LibraryViews GetCurrentPanelView();
        protected abstract void SetPanelView(LibraryViews view);
        protected abstract string GetMixpanelTypeText();

        /// <summary>
        /// base.Awake runs first; the search controller must exist before InitializeSubPages hands
        /// it on. Each subscription made here is undone one for one in OnDestroy.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            tilesPreviewRenderer = LibraryTilesPreviewRenderer.Instance;
            fullscreenPreviewRenderer = LibraryFullscreenPreviewRenderer.Instance;

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LibraryUiManager>().WithUnityContext(this);

            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-backspace", GoBack);
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-mouse", GoBack);
            
            librarySearchController = new MotionLibrarySearchController(MotionLibraryManager, GetLibraryType());
            
            TeamAPI.onTeamChanged += TeamAPI_onTeamChanged;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged += SelectedDashboardPanelView_OnValueChanged;
            
            searchResultsManager.onTextSearchRequested += SearchResultsManager_onTextSearchRequested;
            searchResultsManager.onGoBack += SearchResultsManager_onGoBack;
            
            // Only the tile managers returned at this moment are wired; OnDestroy calls
            // GetTilesManagers again to unsubscribe, so both calls are expected to yield the same
            // managers.
            foreach (MotionLibraryTilesManager tilesManager in GetTilesManagers())
            {
                tilesManager.onAssetEntryStartHovering += MotionLibraryTilesManager_OnAssetEntryStartHovering;
                tilesManager.onAssetEntryStopHovering += MotionLibraryTilesManager_OnAssetEntryStopHovering;
                tilesManager.onMovePreviewCamera += MotionLibraryTilesManager_OnMovePreviewCamera;
                tilesManager.onEntryOpenAssetView += MotionLibraryTilesManager_OnEntryOpenAssetView;
                tilesManager.onToggleAddAssetToCart += MotionLibraryTilesManager_onToggleAddAssetToCart;
                tilesManager.onItemDownloadRequest += MotionLibraryTilesManager_onItemDownloadRequest;
            }

            fullscreenViewController.onGoBack += FullscreenViewController_onGoBack;
            fullscreenViewController.onToggleAddRemoveToCart += FullscreenViewController_onToggleAddRemoveToCart;
            fullscreenViewController.onDownloadAssetFbxPress += FullscreenViewController_onDownloadAssetFbxPress;
            
            // Raises the base class change notification once wiring is done, as
            // SetActiveScreenType does after each screen change.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Mirrors every subscription from Awake, then disposes the static image download manager.
        /// </summary>
        protected virtual void OnDestroy()
        {
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("go-back-backspace", GoBack);
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("go-back-mouse", GoBack);
            
            TeamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanelView_OnValueChanged;

            searchResultsManager.onTextSearchRequested -= SearchResultsManager_onTextSearchRequested;
            searchResultsManager.onGoBack -= SearchResultsManager_onGoBack;
            
            foreach (MotionLibraryTilesManager tilesManager in GetTilesManagers())
            {
                tilesManager.onAssetEntryStartHovering -= MotionLibraryTilesManager_OnAssetEntryStartHovering;
                tilesManager.onAssetEntryStopHovering -= MotionLibraryTilesManager_OnAssetEntryStopHovering;
                tilesManager.onMovePreviewCamera -= MotionLibraryTilesManager_OnMovePreviewCamera;
                tilesManager.onEntryOpenAssetView -= MotionLibraryTilesManager_OnEntryOpenAssetView;
                tilesManager.onToggleAddAssetToCart -= MotionLibraryTilesManager_onToggleAddAssetToCart;
                tilesManager.onItemDownloadRequest -= MotionLibraryTilesManager_onItemDownloadRequest;
            }
            
            fullscreenViewController.onGoBack -= FullscreenViewController_onGoBack;
            fullscreenViewController.onToggleAddRemoveToCart -= FullscreenViewController_onToggleAddRemoveToCart;
            fullscreenViewController.onDownloadAssetFbxPress -= FullscreenViewController_onDownloadAssetFbxPress;
            
            MotionLibraryImageDownloadManager.Dispose();
        }

        /// <summary>
        /// Only marks the data as stale; the reload happens the next time this library's panel is
        /// selected.
        /// </summary>
        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            _initialized = false;
        }

        /// <summary>
        /// async void event handler, so Initialize errors are caught here. Events for other panels
        /// are ignored. The first selection (or one after a team change or failure) loads the data;
        /// later selections while active reset to the initial view, e.g. a user in fullscreen
        /// preview who leaves and comes back lands on the initial view with an empty history.
        /// </summary>
        private async void SelectedDashboardPanelView_OnValueChanged(object sender, DashboardPanelsEnum selectedDashboardPanel)
        {
            if (LibraryTypeToDashboardPanel(GetLibraryType()) != selectedDashboardPanel)
            {
                return;
            }
            
            if (!_initialized)
            {
                // The progressor is listed on TeamAPI while loading and removed in finally,
                // whether the load succeeds or throws.
                StudioRuntimeTask progressor = new("Loading library data", StudioRuntimeTaskId.LibraryTabLoading);
                TeamAPI.progressors.Add(progressor);
          
                try
                {
                    // Set before awaiting, so a selection event arriving during the load takes the
                    // other branch instead of loading twice.
                    _initialized = true;
                    await Initialize(progressor);
                }
                catch (Exception e)
                {
                    // Cleared so the next selection of this panel retries the load.
                    _initialized = false;
                    ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_INITIALIZE_FAILED, e, transform);
                }
                finally
                {
                    TeamAPI.progressors.Remove(progressor);
                }
            }
            else if (isActiveAndEnabled)
            {
                // Already on the initial view: history is left as it is.
                if (GetCurrentPanelView() == GetInitialPanelView()) return;
                
                screenHistory.Clear();
                // Not saved to history, so the reset itself cannot be gone back to.
                SetActiveScreenType(GetInitialPanelView(), false);
            }
            
        }

        private void MotionLibraryTilesManager_OnMovePreviewCamera(object sender, Vector2 cameraMovement)
        {
            tilesPreviewRenderer.MovePreviewCamera(cameraMovement);
        }

        /// <summary>
        /// A previous tile's preview is stopped first in case its stop event was not received;
        /// sender and args are cached so the preview can be stopped later even without a stop
        /// event.
        /// </summary>
        private void MotionLibraryTilesManager_OnAssetEntryStartHovering(object sender, TilePreviewArgs tilePreviewArgs)
        {
            StopCachedHoveringTileIfExists();
            // Only tile managers are subscribed in Awake, so the sender is always one of them.
            _currentlyHoveringTileManager = (MotionLibraryTilesManager)sender;
            _currentlyHoveringTilePreviewArgs = tilePreviewArgs;
            
            // The async lambda is not awaited by anyone, so its exceptions are caught and logged
            // inside it rather than shown to the user.
            AsyncThread.RunOnMainThread(async () =>
            {
                try
                {
                    await tilesPreviewRenderer.DownloadAndStartPreviewOfTile(tilePreviewArgs);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Asset preview playback failed");
                }
            });
        }

        /// <summary>
        /// Does nothing when no preview is tracked; otherwise stops it and clears the cache so a
        /// later stop or start does not stop it again.
        /// </summary>
        private void MotionLibraryTilesManager_OnAssetEntryStopHovering(object sender, TilePreviewArgs tilePreviewArgs)
        {
            if (_currentlyHoveringTileManager == null || _currentlyHoveringTilePreviewArgs is null) return;
            tilesPreviewRenderer.StopPreviewOfTile(_currentlyHoveringTileManager, tilePreviewArgs);
            _currentlyHoveringTileManager = null;
            _currentlyHoveringTilePreviewArgs = null;
        }

        /// <summary>
        /// The hover preview and the tile's loading bar are stopped before the tile's asset opens
        /// fullscreen.
        /// </summary>
        private void MotionLibraryTilesManager_OnEntryOpenAssetView(object sender, LibraryTileEntry libraryTileEntry)
        {
            StopCachedHoveringTileIfExists();

            libraryTileEntry.previewComponent.StopAndHideLoadingBar();
            OpenAssetInFullScreenView(libraryTileEntry.value);
        }

        private async void MotionLibraryTilesManager_onToggleAddAssetToCart(object sender, MotionLibraryAssetViewData libraryTileEntry)
        {
            await ToggleAddRemoveItem(libraryTileEntry);
        }

        /// <summary>
        /// Shared by the tile and fullscreen cart buttons. The asset's current state picks the
        /// action: not owned adds it to the cart, in cart removes it; any other state does nothing,
        /// as the switch has no default. Failures show a cart error popup.
        /// </summary>
        private async Task ToggleAddRemoveItem(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            try
            {
                AssetState assetState = MotionLibraryManager.GetAssetState(motionLibraryAssetViewData);
                
                switch (assetState)
                {
                    case AssetState.USER_DOES_NOT_OWN:
                        await MotionLibraryManager.AddAssetToCartAsync(motionLibraryAssetViewData);
                        break;
                    case AssetState.USER_IN_CART:
                        await MotionLibraryManager.RemoveAssetFromCartAsync(motionLibraryAssetViewData);
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_UPDATE_CART_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Stops the tracked preview but leaves the cache fields set; they are cleared only by the
        /// stop-hover handler or overwritten by the next hover start.
        /// </summary>
        private void StopCachedHoveringTileIfExists()
        {
            if (_currentlyHoveringTileManager == null || _currentlyHoveringTilePreviewArgs is null) return;
            tilesPreviewRenderer.StopPreviewOfTile(_currentlyHoveringTileManager, _currentlyHoveringTilePreviewArgs);
        }

        private void MotionLibraryTilesManager_onItemDownloadRequest(object sender, MotionLibraryAssetViewData asset)
        {
            DownloadAssetFbx(asset);
        }

        /// <summary>
        /// async void wrapper; OnTextSearchRequested catches its own errors.
        /// </summary>
        private async void SearchResultsManager_onTextSearchRequested(object sender, SearchBarEventArgs args)
        {
            await OnTextSearchRequested(args);
        }

        /// <summary>
        /// Both page back buttons and the keyboard shortcuts end in GoBack.
        /// </summary>
        private void SearchResultsManager_onGoBack(object sender, EventArgs e)
        {
            GoBack();
        }
        
        private void FullscreenViewController_onGoBack(object sender, EventArgs e)
        {
            GoBack();
        }

        private async void FullscreenViewController_onToggleAddRemoveToCart(object sender, MotionLibraryAssetViewData asset)
        {
            await ToggleAddRemoveItem(asset);
        }

        private void FullscreenViewController_onDownloadAssetFbxPress(object sender, MotionLibraryAssetViewData asset)
        {
            DownloadAssetFbx(asset);
        }

        #region Data loading and setup

        /// <summary>
        /// Order matters: library data for the selected team loads first, then the sub-pages are
        /// set up, then the initial view is shown without touching history. Exceptions reach the
        /// panel selection handler.
        /// </summary>
        protected async Task Initialize(StudioRuntimeTask progressor)
        {
            await MotionLibraryManager.InitializeAndLoad(TeamAPI.selectedTeamId, progressor);
            await InitializeSubPages();
            SetActiveScreenType(GetInitialPanelView(), false);
        }

        /// <summary>
        /// Subclasses may override to set up further sub-pages; the search page is awaited before
        /// the fullscreen page is set up.
        /// </summary>
        protected virtual async Task InitializeSubPages()
        {
            await searchResultsManager.Initialize(GetLibraryType(), librarySearchController);
            
            fullscreenViewController.Initialize(GetLibraryType(), fullscreenPreviewRenderer);
        }
        
        /// <summary>
        /// By default only the search results page's tile manager; overrides can add more, and the
        /// list is requested in both Awake and OnDestroy.
        /// </summary>
        protected virtual List<MotionLibraryTilesManager> GetTilesManagers()
        {
            return new List<MotionLibraryTilesManager>
            {
                searchResultsManager.GetTilesManager(),
            };
        }

        #endregion

        #region UI screen state management

        /// <summary>
        /// Called whenever the dashboard becomes the active screen.
        /// </summary>
        protected virtual void ResetSearchText()
        {
            searchResultsManager.ResetSearchText();
        }
        
        /// <summary>
        /// Fills the fullscreen page, turns on actor-following in both the renderer and the
        /// controller, switches screen while recording the current one in history, then tracks the
        /// view.
        /// </summary>
        protected void OpenAssetInFullScreenView(MotionLibraryAssetViewData asset)
        {
            fullscreenViewController.UpdateDetailsFromAssetData(asset);
            fullscreenPreviewRenderer.SetCameraActorFollowState(true);
            fullscreenViewController.SetActorFollow(true);

            SetActiveScreenType(LibraryViews.FullScreenPreview);
            
            //track events
            MixPanelTrackingManager.TrackLibraryAssetViewed(asset.molibAssetMetaData, GetMixpanelTypeText());
        }

        /// <summary>
        /// Shared between team tab and organization tab categories.
        /// </summary>
        protected async Task OnTextSearchRequested(SearchBarEventArgs args)
        {
            // Switching happens before the search, so if the search throws the user is already on
            // the results screen when the error popup appears.
            try
            {
                if (GetCurrentPanelView() != LibraryViews.SearchResults)
                {
                    SetActiveScreenType(LibraryViews.SearchResults);
                }

                // Filters are cleared only when the search bar event asks for it.
                await librarySearchController.SearchMotionLibrary(args.searchQuery, clearFilters: args.forceClearFilters);
                MixPanelTrackingManager.TrackLibraryTextSearchUsed(args.searchQuery, librarySearchController.GetCurrentSearchResultsCount(), GetLibraryType());
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED, e, transform);
            }
        }
        
        /// <summary>
        /// Shared between team tab and organization tab categories.
        /// </summary>
        protected async Task OnPublisherSearchRequested(RmpOrganization publisher)
        {
            try
            {
                if (GetCurrentPanelView() != LibraryViews.SearchResults)
                {
                    SetActiveScreenType(LibraryViews.SearchResults);
                }

                // The search uses the publisher id, while tracking records its name.
                await librarySearchController.SearchForPublisherAssets(publisher.id);
                MixPanelTrackingManager.TrackMotionLibraryPublisherPageViewed(publisher.name);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_PUBLISHER_SEARCH_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Shared between team tab and organization tab categories.
        /// </summary>
        protected async Task OnCategorySearchRequested(string categoryToSearchFor)
        {
            try
            {
                if (GetCurrentPanelView() != LibraryViews.SearchResults)
                {
                    SetActiveScreenType(LibraryViews.SearchResults);
                }

                // Same flow as the text search: switch to results first, search, then track only
                // on success.
                await librarySearchController.SearchForSpecificCategory(categoryToSearchFor);
                MixPanelTrackingManager.TrackMotionLibraryCategoryViewed(categoryToSearchFor);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Example: dashboard → search results gives history [Dashboard]; then → fullscreen gives
        /// [Dashboard, SearchResults]; GoBack pops SearchResults and shows it without saving,
        /// leaving [Dashboard].
        /// </summary>
        public void SetActiveScreenType(LibraryViews newScreen, bool saveToHistory = true)
        {
            var oldScreen = GetCurrentPanelView();
            
            if (saveToHistory)
            {
                // Staying on the same screen records nothing, and a screen already in history is
                // not pushed again.
                if (newScreen != oldScreen && !screenHistory.Contains(oldScreen))
                {
                    screenHistory.Add(oldScreen);
                }
            }

            SetPanelView(newScreen);

            // Reset the search field if we go back to the Dashboard.
            if (newScreen == LibraryViews.MotionLibraryDashboard)
            {
                // Entering the dashboard always clears the search text.
                ResetSearchText();
            } 

            // Ensure that tile previews stop animating, if there are any, whenever we change screens
            tilesPreviewRenderer.StopAnimatingAndClearTileStateData();

            // Listeners are notified after every screen change, including ones not saved to
            // history.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Returns the previous screen from history and optionally removes it from the history.
        /// If there is no previous screen, returns to the initial screen.
        /// </summary>
        /// <returns>The previously active screen type.</returns>
        private LibraryViews GetPreviousScreen(bool removeFromHistory = true)
        {
            if (screenHistory.Count > 0)
            {
                LibraryViews previousScreen = screenHistory[^1];
                
                if (removeFromHistory)
                {
                    screenHistory.RemoveAt(screenHistory.Count - 1);
                }

                return previousScreen;
            }

            return GetInitialPanelView();
        }

        /// <summary>
        /// Downloads go to a "MotionLibrary" folder under the platform's persistent data path.
        /// </summary>
        public static string GetDownloadFolderPath()
        {
            return CrossPlatform.PathPersistentData("MotionLibrary");
        }
        
        /// <summary>
        /// The folder is created first so opening it works even before any download; this is also
        /// handed to the FBX download as its callback.
        /// </summary>
        public static void OpenDownloadFolderPath()
        {
            CrossPlatform.CreateFolderIfNotExist(GetDownloadFolderPath());
            CrossPlatform.OpenFolder(GetDownloadFolderPath());
        }

        public static string GetAssetPath(MotionLibraryAssetViewData asset)
        {
            // The file name is the sanitized asset name plus ".fbx"; a null name gives just
            // ".fbx".
            return Path.Combine(GetDownloadFolderPath(), $"{ToFileName(asset.name)}.fbx");
        }

        private static string ToFileName(string name)
        {
            // Each invalid file-name character becomes one underscore, e.g. "Run/Jump" gives
            // "Run_Jump" and "a:?b" gives "a__b".
            return string.Join("_", (name ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// The fullscreen controller is marked busy for the download and cleared on both success
        /// and failure; tracking happens only on success.
        /// </summary>
        private async void DownloadAssetFbx(MotionLibraryAssetViewData asset)
        {
            // Collect all settings here and pass them to the function. 
            // Asset selection etc can happen between starting the function 
            // and actual FBX export.
            CrossPlatform.CreateFolderIfNotExist(GetDownloadFolderPath());

            string fileDownloadPath = GetAssetPath(asset);

            try
            {
                fullscreenViewController.SetIsActionInProgress(true);
                
                // The extension is stripped back off, so the manager receives the sanitized name
                // and the download folder separately.
                await MotionLibraryManager.DownloadAssetFbx(asset.molibAssetMetaData.asset_id, GetDownloadFolderPath(), Path.GetFileNameWithoutExtension(fileDownloadPath), OpenDownloadFolderPath);
                
                fullscreenViewController.SetIsActionInProgress(false);
                MixPanelTrackingManager.TrackLibraryAssetDownloaded(asset.molibAssetMetaData);
            }
            catch (Exception e)
            {
                fullscreenViewController.SetIsActionInProgress(false);
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_DOWNLOAD_FBX_ASSET_FAILED, e, transform);
            }
            finally
            {
                // Runs whether the download succeeded or failed.
                UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.MOTION_LIBRARY_DOWNLOAD);
            }
        }

        #endregion

        #region UI Listeners

        /// <summary>
        /// Shared by both keyboard shortcuts and both page back events; not saving to history stops
        /// back and forth between two screens from building up entries.
        /// </summary>
        public void GoBack()
        {
            SetActiveScreenType(GetPreviousScreen(), false);
        }

        /// <summary>
        /// Unlike the other searches this one searches first and switches screen only on success,
        /// so a failure leaves the current screen shown.
        /// </summary>
        public async void SearchForAllResults()
        {
            try
            {
                await librarySearchController.SearchForAllResults();
                SetActiveScreenType(LibraryViews.SearchResults);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_SEARCH_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Used to ignore dashboard selections meant for other panels; any library type not listed
        /// maps to the motion library panel.
        /// </summary>
        public static DashboardPanelsEnum LibraryTypeToDashboardPanel(LibraryType libraryType)
        {
            return libraryType switch
            {
                LibraryType.MOTION_LIBRARY => DashboardPanelsEnum.MotionLibrary,
                LibraryType.TEAM_LIBRARY => DashboardPanelsEnum.TeamLibrary,
                _ => DashboardPanelsEnum.MotionLibrary,
            };
        }

        #endregion
    }
}
