/*
 * Builds and maintains the scene tiles for a project view. Given an event list of scenes, it
 * filters them through a project-scenes rule and creates one DashboardSceneEntry per scene that
 * passes. Setup takes two steps: OnInstantiate prepares sorting, filtering and viewport-based
 * limiting, and Initialize supplies the APIs, the user and the data source. A viewport helper
 * reports how many tiles fit, and that number caps the rule and triggers refiltering. Scene add
 * and delete events, the own-scenes-only preference and thumbnail updates also refilter or refresh
 * entries, and opening an entry loads the scene, showing a pop-up on failure.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Serilog;
using ILogger = Serilog.ILogger;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using System;
using System.Linq;
using Studio2;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardSceneManager : EntryGenericInstancer<DashboardSceneEntry>, IAmInstantiated
    {
        public event EventHandler<int> onEntryCountChanged;
        public event EventHandler<int> onMaxEntriesAllowedChanged;
        
        private readonly DashboardPanelsEnum _thisPanel = DashboardPanelsEnum.Projects;
        private readonly DashboardTeamProjectScenesRule _projectScenesRule = new DashboardTeamProjectScenesRule();

        private LimitActiveChildrenInViewport _limitActiveChildren;
        private IDashboardAPI _dashboardAPI;
        private ITeamAPI _teamAPI;
        private IInternetConnectivityManager _internetConnectivityManager;
        private StudioUser _currentUser;
        private ILogger _logger;

        /// <summary>
        /// Creator names are shown only while all scenes are listed, not when the preference limits
        /// the list to the user's own.
        /// </summary>
        private bool ShowCreatedByName => !StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;

        /// <summary>
        /// Left empty so the base setup runs from OnInstantiate instead of Unity's Awake; OnDestroy
        /// likewise defers to OnDestroyed.
        /// </summary>
        protected override void Awake()
        {
        }

        protected override void OnDestroy()
        {
        }

        public void OnInstantiate()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardSceneManager>();
            // Sorting follows the saved option for the Projects panel, and max-range is enabled so
            // the rule can cap how many scenes pass the filter.
            _projectScenesRule.SetSortingOption(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_thisPanel));
            _projectScenesRule.SetApplyMaxRange(true);
            
            SetFilterRule(_projectScenesRule);

            StudioUIManager.onSceneThumbnailUpdated += StudioUIManager_onSceneThumbnailUpdated;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;

            // Created after the rule is configured because it receives the rule and reports the
            // visible count back through onMaxVisibleChildrenChanged.
            _limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, _projectScenesRule);
            _limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
        }

        public void OnDestroyed()
        {
            base.OnDestroy();

            StudioUIManager.onSceneThumbnailUpdated -= StudioUIManager_onSceneThumbnailUpdated;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;

            if (_limitActiveChildren != null)
            {
                _limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
                _limitActiveChildren.Dispose();
            }

            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
                _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
            }
        }

        /// <summary>
        /// Async void, so creation does not wait for initialization; the count event fires only
        /// after Initialize finishes. Project names are never shown here (false).
        /// </summary>
        protected override async void OnEntryToBeCreated(DashboardSceneEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onSceneOpen += Entry_onSceneOpen;
            
            await entry.Initialize(_logger, _dashboardAPI, _teamAPI, _internetConnectivityManager, _currentUser, false, ShowCreatedByName);

            onEntryCountChanged?.Invoke(this, entries.Count);
        }

        protected override void OnEntryToBeDestroyed(DashboardSceneEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onSceneOpen -= Entry_onSceneOpen;

            onEntryCountChanged?.Invoke(this, entries.Count);
        }

        private void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int maxChildren)
        {
            // The cap must change before refiltering so the new count applies, and listeners are
            // told afterwards.
            _projectScenesRule.UpdateMaxRangeValue(maxChildren);
            FilterDataSource();
            onMaxEntriesAllowedChanged?.Invoke(this, maxChildren);
        }

        private async void StudioUIManager_onSceneThumbnailUpdated(object sender, SceneId sceneId)
        {
            // Only a scene that currently has an entry is refreshed; scenes filtered out have none
            // and are skipped.
            var foundSceneEntry = entries.FirstOrDefault(scene => scene.value.scene_id == sceneId);
            if (foundSceneEntry != null)
            {
                await foundSceneEntry.UpdateSceneThumbnail();
            }
        }

        private void ShowOwnScenesOnly_onValueChanged(object sender, bool e)
        {
            // Entries update their label before the refilter, which can also change which scenes
            // appear.
            foreach (DashboardSceneEntry sceneEntry in entries)
            {
                sceneEntry.SetShowCreatedByName(ShowCreatedByName);
            }

            FilterDataSource();
        }

        private void DashboardAPI_onSceneDeleted(object sender, RmpScene e)
        {
            FilterDataSource();
        }

        private void DashboardAPI_onSceneAdded(object sender, RmpScene e)
        {
            FilterDataSource();
        }

        /// <summary>
        /// Expects OnInstantiate to have run, because SetDataSource filters through the rule
        /// prepared there; the user is passed to the rule first so the first filter already uses
        /// it.
        /// </summary>
        public void Initialize(IDashboardAPI dashboardAPI, ITeamAPI teamAPI, IInternetConnectivityManager internetConnectivityManager, StudioUser currentUser, EventList<RmpScene> scenesDatasource)
        {
            _dashboardAPI = dashboardAPI;
            _dashboardAPI.onSceneAdded += DashboardAPI_onSceneAdded;
            _dashboardAPI.onSceneDeleted += DashboardAPI_onSceneDeleted;

            _teamAPI = teamAPI;
            _internetConnectivityManager = internetConnectivityManager;
            _currentUser = currentUser;
            _projectScenesRule.UpdateUser(_currentUser);
            
            SetDataSource(scenesDatasource);
        }

        /// <summary>
        /// Detaches only the API events; viewport and preference subscriptions stay until
        /// OnDestroyed.
        /// </summary>
        public void DeInitialize()
        {
            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
                _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
            }
        }
        
        /// <summary>
        /// ErrorCodeException is shown as it is; any other failure is wrapped with the scene ID,
        /// which stays null when the sender was not an entry.
        /// </summary>
        private async void Entry_onSceneOpen(object sender, EventArgs e)
        {
            RmpScene scene = null;
            try
            {
                if (!(sender is DashboardSceneEntry sceneEntry))
                {
                    throw new ArgumentException("sender is not a valid DashboardSceneEntry");
                }

                scene = sceneEntry.value;
                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW, true);
            }
            catch (ErrorCodeException errorCodeEx)
            {
                ErrorPopupPanel.ShowMessage(errorCodeEx, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(scene?.scene_id, ex), transform);
            }
        }
    }
}
