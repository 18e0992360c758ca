/*
 * Backs one scene tile on the dashboard. It holds a scene record (value, from the base entry) and
 * turns it into display strings, availability flags and a right-click menu. Initialize must run
 * after value is set: it captures the user, APIs and connectivity manager, works out permissions
 * and offline availability, subscribes to project, scene and connectivity events, then fills in
 * dates, names and the thumbnail. Those events refresh only the matching fields, and
 * OnEntryDestroyed detaches them again. Each state change ends in RaiseOnValueChanged so bound UI
 * rereads the properties, and opening a scene is only announced through onSceneOpen for a listener
 * to carry out.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.MultiImageButton;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Helper;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using GarmeDor.models;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    [RequireComponent(typeof(MultiImageButton))]
    [RequireComponent(typeof(RightClickContextMenu))]
    public class DashboardSceneEntry : DashboardBaseSceneEntry
    {
        public event EventHandler onSceneOpen;

        private RightClickContextMenu _rightClickContextMenu;
        private IDashboardAPI _dashboardAPI;
        private IInternetConnectivityManager _internetConnectivityManager;
        private StudioUser _currentUser;

        /// <summary>
        /// Set once in Initialize from the dashboard API, and used to enable both the Rename and
        /// the Delete menu items.
        /// </summary>
        private bool _canModifyDelete;
        private bool _createdByLoggedInUser;
        private string _createdBy;
        /// <summary>
        /// True when the scene can be opened or copied without a connection; it is queried again on
        /// every connectivity change.
        /// </summary>
        private bool _isSceneDataDownloaded;
        private bool _canCopyScene;
        
        private ILogger _logger;

        /// <summary>
        /// Whether this scene will be shown in UI and since a scene can't be opened without creating it, then it's available to open as well.
        /// </summary>
        public bool IsAvailableToOpen => string.IsNullOrWhiteSpace(SceneUnavailableTooltip);

        /// <summary>
        /// Used by the UI to decide whether to show the Project name or not.
        /// </summary>
        public bool ShowProjectName { get; private set; }

        /// <summary>
        /// Used by the UI to decide whether to show the user who created this scene or not.
        /// </summary>
        public bool ShowCreatedByName { get; private set; }

        public string ProjectName { get; private set; }

        /// <summary>
        /// Capitalised for display only; DescriptionText uses the raw name in _createdBy.
        /// </summary>
        public string CreatedBy => UiUtilities.UppercaseFirstLetter(_createdBy);

        public string CreatedAt { get; private set; }
        public string CreatedAtDate { get; private set; }

        public string LastModified { get; private set; }
        public string LastModifiedDate { get; private set; }

        /// <summary>
        /// Reads as "Updated &lt;time ago&gt;", with " by &lt;creator&gt;" appended only while
        /// ShowCreatedByName is true; the time is recomputed from value.last_modified on every
        /// read.
        /// </summary>
        public string DescriptionText => $"Updated {TimeHelper.GetTimeAgo(value.last_modified)}{(ShowCreatedByName ? $" by {_createdBy}" : "")}";

        /// <summary>
        /// Recomputed on every read, so it follows connectivity and download state without caching;
        /// a null or whitespace result is what makes IsAvailableToOpen true.
        /// </summary>
        public string SceneUnavailableTooltip => GetIsAvailableToOpenTooltip();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            _rightClickContextMenu = GetComponent<RightClickContextMenu>();
            // The menu is filled by this handler each time it opens, not once here.
            _rightClickContextMenu.onContextMenuOpen += RightClickContextMenu_onContextMenuOpen;

            RaiseOnValueChanged();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            _rightClickContextMenu.onContextMenuOpen -= RightClickContextMenu_onContextMenuOpen;

            // Detaches from the global connectivity manager as well as from the one passed to
            // Initialize; removing a handler that was never attached leaves a C# event unchanged.
            StudioRuntimeUnity.internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;

            // Null when Initialize never ran, in which case nothing was subscribed.
            if (_dashboardAPI != null)
            {
                _dashboardAPI.onProjectUpdated -= DashboardAPI_onProjectUpdated;
                _dashboardAPI.onSceneUpdated -= DashboardAPI_onSceneUpdated;
            }

            if (_internetConnectivityManager != null)
            {
                _internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;
            }
        }

        /// <summary>
        /// Items are added on each open, so their enabled state reflects the flags at that moment:
        /// Open follows the tooltip logic, Rename and Delete need modify rights, Copy needs
        /// GetCanCopyScene, and copying the ID is always enabled.
        /// </summary>
        private void RightClickContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Open scene", OpenScene, IsAvailableToOpen));
            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Rename scene", OpenRenameScenePanel, _canModifyDelete));
            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Copy scene", OpenCopyScenePanel, _canCopyScene));

            _rightClickContextMenu.AddDividerLine();

            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Delete scene", OpenDeleteSceneConfirmPanel, _canModifyDelete));

            _rightClickContextMenu.AddDividerLine();

            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Copy scene ID to clipboard", CopySceneIdToClipboard, true));
        }

        private void DashboardAPI_onProjectUpdated(object sender, RmpProject project)
        {
            // The API raises this for any project; only this entry's project triggers a refresh.
            if (project.project_id == value.project_id)
            {
                UpdateProjectInfo();
            }
        }

        private void DashboardAPI_onSceneUpdated(object sender, RmpScene e)
        {
            // Ignores updates to other scenes.
            if (e.scene_id == value.scene_id)
            {
                UpdateSceneInfo();
            }
        }

        /// <summary>
        /// Runs as async void and is never awaited; the download check is repeated before copy
        /// permission is recomputed because GetCanCopyScene reads that flag.
        /// </summary>
        private async void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
        {
            _isSceneDataDownloaded = await StudioRuntimeUnity.IsSceneAvailableOffline(value);
            _canCopyScene = GetCanCopyScene();

            RaiseOnValueChanged();
        }

        public async Task Initialize(ILogger logger, IDashboardAPI dashboardAPI, ITeamAPI teamAPI, IInternetConnectivityManager internetConnectivityManager, StudioUser currentUser, bool showProjectName, bool showCreatedByName)
        {
            // Set first because GetProjectName and UpdateSceneThumbnail log their failures through
            // it.
            _logger = logger.ForContext<DashboardSceneEntry>().WithUnityContext(this);
            _currentUser = currentUser;
            _dashboardAPI = dashboardAPI;
            _internetConnectivityManager = internetConnectivityManager;

            // Ownership feeds the open tooltip: a scene created by someone else can only be opened
            // while the viewer feature flag is on.
            _createdByLoggedInUser = currentUser.userId == value.created_by;
            _canModifyDelete = _dashboardAPI.CanModifyOrDeleteAsset(currentUser, value);
            // Awaited before GetCanCopyScene, which reads both this flag and _currentUser.
            _isSceneDataDownloaded = await StudioRuntimeUnity.IsSceneAvailableOffline(value);
            _canCopyScene = GetCanCopyScene();

            // Events raised during the await above are not received, but UpdateSceneInfo and
            // UpdateProjectInfo below read the current state anyway.
            _dashboardAPI.onProjectUpdated += DashboardAPI_onProjectUpdated;
            _dashboardAPI.onSceneUpdated += DashboardAPI_onSceneUpdated;

            _internetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;

            CreatedAtDate = UiUtilities.TimestampToDateString(value.created_at);
            // A null time-ago result becomes an empty string, so the bound text is never null.
            CreatedAt = TimeHelper.GetTimeAgo(value.created_at) ?? "";
            _createdBy = UiUtilities.GetUsername(value.created_by, teamAPI, _logger, currentUser.userId);

            SetShowProjectName(showProjectName);
            SetShowCreatedByName(showCreatedByName);

            UpdateSceneInfo();
            UpdateProjectInfo();

            // Thumbnail failures are caught and logged inside UpdateSceneThumbnail, so Initialize
            // still reaches the final notification.
            await UpdateSceneThumbnail();
            
            RaiseOnValueChanged();
        }

        public async Task UpdateSceneThumbnail()
        {
            try
            {
                SetSceneThumbnail(await StudioUIManager.GetSceneThumbnail(value));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set scene thumbnail");
            }
        }

        public void SetShowProjectName(bool showName)
        {
            ShowProjectName = showName;
            RaiseOnValueChanged();
        }

        public void SetShowCreatedByName(bool showName)
        {
            ShowCreatedByName = showName;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Returns "N/A" instead of throwing when the project cannot be resolved, so the entry can
        /// still be displayed.
        /// </summary>
        private string GetProjectName()
        {
            try
            {
                return _dashboardAPI.GetProjectNameFromId(value.project_id);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not find project with ID {ProjectID} in team ID {TeamID}", value.project_id, StudioUIManager.config.selectedTeam.Value.team_id);
                return "N/A";
            }
        }

        /// <summary>
        /// Copying needs a user with create rights plus either a connection or locally downloaded
        /// data; for example, offline with data downloaded gives true, and offline without it gives
        /// false.
        /// </summary>
        private bool GetCanCopyScene()
        {
            if (_currentUser == null || !_currentUser.canCreate)
            {
                return false;
            }

            if (!StudioRuntimeUnity.internetConnectivityManager.hasInternetConnectivity && !_isSceneDataDownloaded)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order. Offline without local data blocks everyone, the creator included;
        /// otherwise the creator or the viewer flag gives null (openable), and anyone else gets a
        /// message naming the creator. Example: online, not the creator, flag off returns the
        /// creator message, so IsAvailableToOpen is false.
        /// </summary>
        private string GetIsAvailableToOpenTooltip()
        {
            if (!StudioRuntimeUnity.internetConnectivityManager.hasInternetConnectivity && !_isSceneDataDownloaded)
            {
                return "Scene data has not been downloaded";
            }

            if (_createdByLoggedInUser || FeatureFlags.TeamSharedScenes.UseOpenSceneAsViewer)
            {
                return null;
            }

            return $"Can only be opened by <b>{_createdBy}</b>";
        }

        public void UpdateSceneInfo()
        {
            LastModified = TimeHelper.GetTimeAgo(value.last_modified) ?? "";
            LastModifiedDate = UiUtilities.TimestampToDateString(value.last_modified);
            RaiseOnValueChanged();
        }

        public void UpdateProjectInfo()
        {
            ProjectName = GetProjectName();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only raises onSceneOpen; the listener does the actual loading.
        /// </summary>
        public void OpenScene()
        {
            onSceneOpen?.Invoke(this, EventArgs.Empty);
        }

        public void OpenRenameScenePanel()
        {
            // Opens the shared create/update panel in edit mode for this scene.
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateScenePanel(ActionType.EDIT, _currentUser, value);
        }

        public void OpenCopyScenePanel()
        {
            // Same panel as rename, opened in copy mode.
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateScenePanel(ActionType.COPY, _currentUser, value);
        }

        public void OpenDeleteSceneConfirmPanel()
        {
            // Hands removal to the dashboard presenter; this entry deletes nothing itself.
            DashboardPresenter.instance.RequestRemoveScene(value);
        }

        public void CopySceneIdToClipboard()
        {
            // A missing scene ID yields null here rather than an exception.
            GUIUtility.systemCopyBuffer = value.scene_id?.Value;
            NotificationSystem.Log($"Scene ID ({value.scene_id}) copied to clipboard");
        }
    }
}
