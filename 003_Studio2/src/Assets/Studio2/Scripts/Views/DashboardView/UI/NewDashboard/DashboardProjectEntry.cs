/*
 * Shows one project on the dashboard and keeps its text and flags current as the project and its
 * scenes change. Initialize must be called once the entry holds its project value. It subscribes
 * to dashboard API events, links a local scene list to that project's scenes, hands that list to
 * the nested scene manager, and then counts scenes. Scene added or deleted events and the
 * own-scenes-only preference trigger a recount, which refilters the nested list, refreshes the
 * date text and raises a change. OnEntryDestroyed undoes these subscriptions and unlinks the scene
 * list.
 */
using System;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Generics;
using Entities.Helper;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Serilog;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardProjectEntry : DataViewEntryWithProperty<RmpProject>
    {
        /// <summary>
        /// Optional: every use is null-checked, so an entry can work without a nested scene list.
        /// </summary>
        [SerializeField] private DashboardSceneManager projectSceneManager;
        /// <summary>
        /// Required: OnEntryStart and OnEntryDestroyed use it without a null check.
        /// </summary>
        [SerializeField] private RightClickContextMenu rightClickContextMenu;

        private IDashboardAPI _dashboardAPI;
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private StudioUser _currentUser;
        /// <summary>
        /// Set only in Initialize and not recomputed on later project updates.
        /// </summary>
        private bool _canModifyOrDeleteProject;
        private string _creatorUsername;
        
        /// <summary>
        /// Total scenes from the dashboard API under the current filter. The visible and maximum
        /// counts below come from the nested manager's events.
        /// </summary>
        private int _scenesCount;
        private int _visibleScenesCount;
        private int _maxVisibleScenesCount;
        
        /// <summary>
        /// Mirror of this project's scene list in the dashboard data. It is linked in Initialize
        /// and is unlinked and cleared on destroy.
        /// </summary>
        private readonly LinkedEventList<RmpScene> _scenes = new LinkedEventList<RmpScene>();
        private ILogger _logger;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            if (projectSceneManager != null)
            {
                // The nested manager is instantiated before its count events are subscribed.
                projectSceneManager.OnInstantiate();
                projectSceneManager.onEntryCountChanged += ProjectSceneManager_onEntryCountChanged;
                projectSceneManager.onMaxEntriesAllowedChanged += ProjectSceneManager_onMaxEntriesAllowedChanged;
            }
            rightClickContextMenu.onContextMenuOpen += RightClickContextMenu_onContextMenuOpen;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            rightClickContextMenu.onContextMenuOpen -= RightClickContextMenu_onContextMenuOpen;
            // This is null if Initialize never ran. Otherwise it is cleared after unsubscribing,
            // so a second call skips this block.
            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
                _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
                _dashboardAPI.onProjectUpdated -= DashboardAPI_onProjectUpdated;
                _dashboardAPI = null;
            }
            
            if (projectSceneManager != null)
            {
                projectSceneManager.onEntryCountChanged -= ProjectSceneManager_onEntryCountChanged;
                projectSceneManager.onMaxEntriesAllowedChanged -= ProjectSceneManager_onMaxEntriesAllowedChanged;
                projectSceneManager.DeInitialize();
                projectSceneManager.OnDestroyed();
            }
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
            _scenes.UnLinkAndClear();
        }

        /// <summary>
        /// Precondition: value must already be set, since project_id and the dates are read from
        /// it. dashboardAPI must be non-null because its events are subscribed directly.
        /// </summary>
        public void Initialize(
            ILogger logger,
            IDashboardAPI dashboardAPI,
            ITeamAPI teamAPI, 
            IStudioMixPanelTrackingManager trackingManager,
            IInternetConnectivityManager internetConnectivityManager,
            StudioUser currentUser,
            string creatorUsername)
        {
            _logger = logger;
            _dashboardAPI = dashboardAPI;
            _mixPanelTrackingManager = trackingManager;
            _currentUser = currentUser;
            _creatorUsername = creatorUsername;

            _dashboardAPI.onSceneAdded += DashboardAPI_onSceneAdded;
            _dashboardAPI.onSceneDeleted += DashboardAPI_onSceneDeleted;
            _dashboardAPI.onProjectUpdated += DashboardAPI_onProjectUpdated;
            // If the project has no scene list, the nested manager stays uninitialized and only an
            // error is logged. The count below is still taken from the API.
            if (_dashboardAPI.dashboardData.projectScenes.TryGetValue(value.project_id, out EventList<RmpScene> projectScenes))
            {
                _scenes.LinkTo(projectScenes);
                if (projectSceneManager != null)
                {
                    projectSceneManager.Initialize(_dashboardAPI, teamAPI, internetConnectivityManager, _currentUser, _scenes);
                }
            }
            else
            {
                _logger.Error("Could not find scenes for project {Project} ({ProjectId})", value.name, value.project_id);
            }

            _canModifyOrDeleteProject = _dashboardAPI.CanModifyOrDeleteAsset(_currentUser, value);
            CreatedAtDate = UiUtilities.TimestampToDateString(value.created_at);
            // The null fallback keeps the bound text non-null when no time-ago string is returned.
            CreatedAt = TimeHelper.GetTimeAgo(value.created_at) ?? "";
            
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;
            // Runs last because it reads the preference, the current user and the API stored
            // above.
            UpdateScenesCount();
        }

        /// <summary>
        /// Keeps the number of scenes the nested list shows, which drives HasNoVisibleScenes.
        /// </summary>
        private void ProjectSceneManager_onEntryCountChanged(object sender, int entriesCount)
        {
            _visibleScenesCount = entriesCount;
            RaiseOnValueChanged();
        }

        private void ProjectSceneManager_onMaxEntriesAllowedChanged(object sender, int maxVisibleScenes)
        {
            // Keeps the nested list's display limit, which ViewAllButtonEnabled compares with the
            // total count.
            _maxVisibleScenesCount = maxVisibleScenes;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The menu is filled each time it opens. Scene creation, rename and delete are added only
        /// for user-modifiable projects. They are enabled by the user's create right or by the
        /// modify/delete check made in Initialize.
        /// </summary>
        private void RightClickContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            rightClickContextMenu.AddMenuItem(new ContextMenuItem(
                "View all scenes",
                SelectProject,
                true
            ));
            if (value.IsUserModifiable())
            {
                rightClickContextMenu.AddMenuItem(new ContextMenuItem(
                    "Create scene in project",
                    OpenCreateNewScenePanel,
                    _currentUser.canCreate
                ));
                rightClickContextMenu.AddDividerLine();
                rightClickContextMenu.AddMenuItem(new ContextMenuItem(
                    "Rename project",
                    OpenProjectRenamePanel,
                    _canModifyOrDeleteProject
                ));
                rightClickContextMenu.AddMenuItem(new ContextMenuItem(
                    "Delete project",
                    OpenDeleteConfirmation,
                    _canModifyOrDeleteProject
                ));
            }
            
            // The divider before the copy item is added only when the menu already has entries.
            if (rightClickContextMenu.HasEntries())
            {
                rightClickContextMenu.AddDividerLine();
            }
            rightClickContextMenu.AddMenuItem(new ContextMenuItem(
                "Copy project ID to clipboard",
                CopyProjectIdToClipboard
            ));
        }

        private void DashboardAPI_onSceneDeleted(object sender, RmpScene scene)
        {
            // The API raises this for scenes of every project, so scenes of other projects are
            // ignored.
            if (scene.project_id != value.project_id)
            {
                return;
            }
            UpdateScenesCount();
        }

        private void DashboardAPI_onSceneAdded(object sender, RmpScene scene)
        {
            // Same project filter as for deletions.
            if (scene.project_id != value.project_id)
            {
                return;
            }
            UpdateScenesCount();
        }
        
        private void DashboardAPI_onProjectUpdated(object sender, RmpProject project)
        {
            // Updates to other projects are ignored. The refresh reads last_modified from this
            // entry's own value.
            if (project.project_id != value.project_id)
            {
                return;
            }
            UpdateProjectInfo();
        }
        
        private void ShowOwnScenesOnly_onValueChanged(object sender, bool e)
        {
            UpdateScenesCount();
        }
        
        /// <summary>
        /// Raises the change that bound views use to re-read every property, including the scene
        /// count set by UpdateScenesCount.
        /// </summary>
        private void UpdateProjectInfo()
        {
            LastModified = TimeHelper.GetTimeAgo(value.last_modified) ?? "";
            LastModifiedDate = UiUtilities.TimestampToDateString(value.last_modified);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Unpublished scenes are always excluded. When own-scenes-only is on, only the current
        /// user's scenes are counted. If the lookup throws, the count becomes 0 (so HasNoScenes is
        /// true) and the error is logged. The finally block refilters the nested list and refreshes
        /// the info in both cases.
        /// </summary>
        private void UpdateScenesCount()
        {
            try
            {
                // The author filter is null when the preference is off.
                UserId authorFilter = StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value ? _currentUser.userId : null;
                _scenesCount = _dashboardAPI.GetProjectSceneCount(value.project_id, hideUnpublishedScenes:true, authorFilter);
            }
            catch (Exception exception)
            {
                _scenesCount = 0;
                _logger.Error(exception, "Could not get scenes count for project ID {ProjectID} in team ID {TeamID}", 
                    value.project_id, StudioUIManager.config.selectedTeam.Value.team_id);
            }
            finally
            {
                if (projectSceneManager != null)
                {
                    projectSceneManager.FilterDataSource();
                }

                UpdateProjectInfo();
            }
        }

        protected override string ViewName => ProjectName;
        public string ProjectName => value.name;
        /// <summary>
        /// Derived from _scenesCount each time it is read, so it changes only after
        /// UpdateScenesCount.
        /// </summary>
        public string ScenesCountText => UiUtilities.SingularPluralCountText(_scenesCount, "scene");
        public string ViewAllLinkText => $"View all {ScenesCountText}";
        public string DescriptionText => value.IsSampleProject() ? "<i>Default project for sample scenes - cannot be modified</i>" : $"Created by <b>{_creatorUsername}</b> {TimeHelper.GetTimeAgo(value.created_at)}";
        public string CreatedBy => UiUtilities.UppercaseFirstLetter(_creatorUsername);
        public string CreatedAt { get; private set; }
        public string CreatedAtDate { get; private set; }
        public string LastModified { get; private set; }
        public string LastModifiedDate { get; private set; }
        public bool HasNoScenes => _scenesCount == 0;
        public bool HasNoVisibleScenes => _visibleScenesCount == 0;
        /// <summary>
        /// False when there is no current user.
        /// </summary>
        public bool AllowNewScenes => value.IsUserModifiable() && (_currentUser?.canCreate ?? false);
        /// <summary>
        /// Exactly one of the header button or the add-scene tile can be shown: the button when
        /// scenes exist and the tile when there are none. Both also require AllowNewScenes.
        /// </summary>
        public bool ShowAddNewSceneHeaderButton => !HasNoScenes && AllowNewScenes;
        public bool ShowAddNewSceneTile => HasNoScenes && AllowNewScenes;
        /// <summary>
        /// Example: with 25 scenes and a limit of 20, the button is enabled. Before the manager
        /// reports a limit, the limit is 0, so any non-zero count enables it.
        /// </summary>
        public bool ViewAllButtonEnabled => _scenesCount > _maxVisibleScenesCount;

        public void OpenCreateNewScenePanel()
        {
            // Passes this project's ID so the new scene is created inside it, or null if the
            // project has no ID.
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(ActionType.CREATE, _currentUser, null, value.project_id?.Value);
        }

        public void SelectProject()
        {
            // The view is tracked before the project is selected.
            _mixPanelTrackingManager.TrackDashboardProjectViewed(value.project_id);
            StudioUIManager.SelectProject(value);
        }

        public void OpenProjectRenamePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateProjectPanel(ActionType.EDIT, _currentUser, value);
        }
        
        public void OpenDeleteConfirmation()
        {
            DashboardPresenter.instance.RequestRemoveProject(value);
        }
        
        public void CopyProjectIdToClipboard()
        {
            // Copies the raw ID string, which is null if the project has no ID.
            GUIUtility.systemCopyBuffer = value.project_id?.Value;
            NotificationSystem.Log($"Project ID ({value.project_id}) copied to clipboard");
        }
    }
}
