/*
 * Defines a sample-scene dashboard entry and the panel manager that lists sample scenes and copies
 * them on request. The entry adds a "Copy and open" item to its right-click menu and turns that
 * item, or a copy-to-project request, into events. The manager links its list to the dashboard
 * API's sampleScenes, loads each entry's thumbnail as the entry is instanced, and on an entry
 * event copies the scene, tracks the copy, selects the target project and opens the copy.
 * Availability follows internet connectivity and the selected team's DisableSyncing entitlement,
 * and each change to either raises onValueChanged.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Generics;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// <summary>
    /// Reports user intent only through events. The subscriber, here
    /// DashboardSampleScenesPanelManager, performs the copy and the open.
    /// </summary>
    public class DashboardSampleSceneEntry : DashboardBaseSceneEntry
    {
        public event EventHandler onSampleSceneOpen;
        public event EventHandler<RmpProject> onSampleSceneCopyToProject;

        private RightClickContextMenu _rightClickContextMenu;
        
        /// <summary>
        /// The context menu is fetched at start, so the entry's GameObject needs a
        /// RightClickContextMenu component. OnEntryDestroyed unsubscribes from that same instance.
        /// </summary>
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            _rightClickContextMenu = GetComponent<RightClickContextMenu>();
            _rightClickContextMenu.onContextMenuOpen += RightClickContextMenu_onContextMenuOpen;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            _rightClickContextMenu.onContextMenuOpen -= RightClickContextMenu_onContextMenuOpen;
        }
        
        /// <summary>
        /// Runs each time the menu opens and adds a "Copy and open" item bound to OpenSampleScene.
        /// </summary>
        private void RightClickContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            _rightClickContextMenu.AddMenuItem(new global::Studio2.Scripts.Models.Sources.ContextMenu.ContextMenuItem("Copy and open", OpenSampleScene, true));
        }
        
        public void OpenSampleScene()
        {
            onSampleSceneOpen?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Forwards the chosen project to listeners, which copy into that project instead of the
        /// selected team's default location.
        /// </summary>
        public void CopySampleSceneToProject(RmpProject project)
        {
            onSampleSceneCopyToProject?.Invoke(this, project);
        }
    }


    
    public class DashboardSampleScenesPanelManager : EntryGenericInstancer<DashboardSampleSceneEntry>, ISerializedProperty
    {
        public event EventHandler onValueChanged;
        
        /// <summary>
        /// _isOffline stays false until the first connectivity event, so samples count as available
        /// until then unless entitlements disable syncing.
        /// </summary>
        public bool IsSampleScenesAvailable => !_isOffline && !_syncingDisabled;

        /// <summary>
        /// Linked to dashboardData.sampleScenes in Awake so that it follows that list. It is
        /// unlinked and cleared in OnDestroy.
        /// </summary>
        private readonly LinkedEventList<RmpScene> _sampleScenes = new LinkedEventList<RmpScene>();
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly StudioRuntimes.FileAPI.Dashboard.IDashboardAPI _dashboardAPI;
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;
        
        private bool _isOffline;
        private bool _syncingDisabled;

        private LimitActiveChildrenInViewport _limitActiveChildren;
        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardSampleScenesPanelManager>().WithUnityContext(this);
            // Unlike the recent-scenes manager, the viewport limiter is optional here. With any
            // other filter rule type it is not created, and no viewport-driven refilter happens.
            var filterRule = FilterRule as IMaxInstancedElementsRule;
            if (filterRule != null)
            {
                _limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, filterRule);
                _limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
            }
            
            // Linking first means the list already holds the current sample scenes when it becomes
            // the data source.
            _sampleScenes.LinkTo(_dashboardAPI.dashboardData.sampleScenes);
            SetDataSource(_sampleScenes);
            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _internetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            
            // Reads the current entitlements once so that _syncingDisabled is set before any
            // change event arrives.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _sampleScenes.UnLinkAndClear();
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
            if (_limitActiveChildren != null)
            {
                _limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
                _limitActiveChildren.Dispose();
            }
            
        }

        /// <summary>
        /// Runs as async void, so the instancer does not wait for the thumbnail. A failed load is
        /// only logged, and the entry keeps no thumbnail.
        /// </summary>
        protected override async void OnEntryToBeCreated(DashboardSampleSceneEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onSampleSceneOpen += Entry_onSampleSceneOpen;
            entry.onSampleSceneCopyToProject += Entry_onSampleSceneCopyToProject;
            
            try
            {
                await UpdateSampleThumbnail(entry);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get thumbnail for {@SampleScene}", entry.value);
            }
        }

        protected override void OnEntryToBeDestroyed(DashboardSampleSceneEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            
            entry.onSampleSceneOpen -= Entry_onSampleSceneOpen;
            entry.onSampleSceneCopyToProject -= Entry_onSampleSceneCopyToProject;
        }
        
        private void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int e)
        {
            FilterDataSource();
        }
        
        /// <summary>
        /// No list rebuild happens here because the linked list is the source. Listeners are only
        /// told to re-read availability.
        /// </summary>
        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
        {
            // Stored inverted so that IsSampleScenesAvailable can combine it with the entitlement
            // flag.
            _isOffline = !isOnline;
            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }
        
        /// <summary>
        /// Copies into the selected team through CopySampleScene, so the target project has to be
        /// found afterwards from the copy's project_id. The progress task is visible in the
        /// dashboard API only while the copy runs. The finally block reports 1 and removes the task
        /// whether the copy succeeds or fails. An insufficient-role ApiException gets its own error
        /// code, and any other failure gets the generic copy error. After a failure copiedScene
        /// stays null, and the method returns before selecting a project or opening a scene.
        /// </summary>
        private async void Entry_onSampleSceneOpen(object sender, EventArgs e)
        {
            RmpScene sampleScene = (sender as DashboardSampleSceneEntry).value;
            RmpScene copiedScene = null;
            var taskName = "Copying sample scene";
            
            var progressor = new StudioRuntimeTask(taskName, StudioRuntimeTaskId.COPY_SCENE);

            _dashboardAPI.progressors.Add(progressor);

            try
            {
                copiedScene = await StudioRuntimeUnity.CopySampleScene(sampleScene, _teamAPI.selectedTeamId, progressor);
                _mixPanelTrackingManager.TrackSampleSceneCopied(sampleScene.name);
            }
            catch (ApiException exception) when (exception.Result == ApiException.ApiResult.InsufficientRole)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.INSUFFICIENT_ROLE, exception, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.COPY_SAMPLE_SCENE_FAILED, exception, transform);
            }
            finally
            {
                progressor.Report(1f);
                _dashboardAPI.progressors.Remove(progressor);
            }

            if (copiedScene == null)
            {
                return;
            }

            // Selects the project the copy landed in and posts the copied-into notification.
            FindAndSelectProject(copiedScene);

            try
            {
                await StudioRuntimeUnity.OpenScene(copiedScene, SceneOpenSources.SAMPLE_SCENES);
            }
            catch (ErrorCodeException error)
            {
                ErrorPopupPanel.ShowMessage(error, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(copiedScene.scene_id, exception), transform);
            }
        }

        /// <summary>
        /// Follows the same flow as Entry_onSampleSceneOpen, but copies into the given project and
        /// passes that project on, so no lookup by id is needed. A single catch checks for an
        /// insufficient-role ApiException by cast, shows the matching error and also logs the
        /// failure with the team and project ids.
        /// </summary>
        private async void Entry_onSampleSceneCopyToProject(object sender, RmpProject project)
        {
            RmpScene sampleScene = (sender as DashboardSampleSceneEntry).value;
            RmpScene copiedScene = null;
            const string taskName = "Copying sample scene";
            
            var progressor = new StudioRuntimeTask(taskName, StudioRuntimeTaskId.COPY_SCENE);
            
            _dashboardAPI.progressors.Add(progressor);

            try
            {
                copiedScene = await StudioRuntimeUnity.CopySampleSceneToProject(project.team_id, project.project_id, sampleScene, progressor);
                _mixPanelTrackingManager.TrackSampleSceneCopied(sampleScene.name);
                NotificationSystem.Log($"Copied scene \"{sampleScene.name}\" into project \"{project.name}\"");
            }
            catch (Exception exception)
            {
                ApiException apiException = exception as ApiException;
                if (apiException != null && apiException.Result == ApiException.ApiResult.InsufficientRole) 
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.INSUFFICIENT_ROLE, apiException, transform);
                }
                else
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.COPY_SAMPLE_SCENE_FAILED, exception, transform);
                }

                _logger.Error(exception, "Failed to create copy of {@SampleScene} to {ProjectID} in {TeamID}", sampleScene, project.project_id, project.team_id);
            }

            // Runs after the catch, which handles every exception, so the progress task ends at 1
            // and is removed on both success and failure.
            progressor.Report(1f);
            _dashboardAPI.progressors.Remove(progressor);

            if (copiedScene == null)
            {
                return;
            }
            
            FindAndSelectProject(copiedScene, project);

            try
            {
                await StudioRuntimeUnity.OpenScene(copiedScene, SceneOpenSources.SAMPLE_SCENES);
            }
            catch (ErrorCodeException error)
            {
                ErrorPopupPanel.ShowMessage(error, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(copiedScene.scene_id, exception), transform);
            }
        }

        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // A team plan with DisableSyncing makes the samples unavailable, and listeners are
            // notified straight away.
            _syncingDisabled = entitlements.DisableSyncing;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Uses the passed project when there is one. Otherwise it searches the loaded projects for
        /// an ID that matches the copy's project_id. If no project is found, only an error is
        /// logged, and both the selection and the notification are skipped.
        /// </summary>
        private void FindAndSelectProject(RmpScene copiedScene, RmpProject project = null)
        {
            RmpProject projectToSelect = project ?? _dashboardAPI.dashboardData.projects.Find(
                x => x.ID == copiedScene.project_id?.Value
            );
            
            if (projectToSelect != null)
            {
                NotificationSystem.Log($"Copied scene \"{copiedScene.name}\" into project \"{projectToSelect.name}\"");
                StudioUIManager.SelectProject(projectToSelect);
            }
            else
            {
                _logger.Error("Samples project could not be found");
            }
        }

        /// <summary>
        /// A null texture leaves the entry's current thumbnail unchanged.
        /// </summary>
        private async Task UpdateSampleThumbnail(DashboardSampleSceneEntry sampleScene)
        {
            Texture2D texture2D = await StudioUIManager.GetSampleSceneThumbnail(sampleScene.value);

            if (texture2D != null)
            {
                sampleScene.SetSceneThumbnail(texture2D);
            }
        }

        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the panel choice to the shared UI context and then notifies listeners, the same
        /// as the recent-scenes manager.
        /// </summary>
        public void SetSelectedPanel(DashboardPanelsEnum enumValue)
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(enumValue);
            RaiseOnValueChanged();
        }
    }
}
