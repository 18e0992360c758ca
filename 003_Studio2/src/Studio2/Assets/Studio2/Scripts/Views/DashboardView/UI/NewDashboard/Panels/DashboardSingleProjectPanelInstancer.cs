/*
 * Creates and manages the scene tiles of the single-project dashboard view. Each new entry gets a
 * scene-open handler and is initialized with the injected dashboard, team, login and connectivity
 * services plus the current name-display flags. Opening a scene goes through the studio runtime,
 * and failures appear as error popups. Global thumbnail updates are routed to the matching tile,
 * and display flags pushed in later are applied to every existing tile.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Serilog;
using ILogger = Serilog.ILogger;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels
{
    public class DashboardSingleProjectPanelInstancer : EntryGenericInstancer<DashboardSceneEntry>
    {
        /// <summary>
        /// Both flags default to true until SetMetadataToShow is called; entries created later are
        /// initialized with whatever values are stored then.
        /// </summary>
        private bool _showCreatedByName = true;
        private bool _showProjectName = true;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<DashboardSingleProjectPanelInstancer>().WithUnityContext(this);
            StudioUIManager.onSceneThumbnailUpdated += StudioUIManager_onSceneThumbnailUpdated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioUIManager.onSceneThumbnailUpdated -= StudioUIManager_onSceneThumbnailUpdated;
        }

        protected override async void OnEntryToBeCreated(DashboardSceneEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // The handler is attached before the awaited initialization, and OnEntryToBeDestroyed
            // removes it again.
            entry.onSceneOpen += Entry_onSceneOpen;
            await entry.Initialize(_logger, _dashboardAPI, _teamAPI,
                _internetConnectivityManager,
                _loginAPI.user,
                _showProjectName,
                _showCreatedByName);
        }

        protected override void OnEntryToBeDestroyed(DashboardSceneEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSceneOpen -= Entry_onSceneOpen;
        }

        private async void Entry_onSceneOpen(object sender, EventArgs e)
        {
            // Declared outside the try so the generic catch can still report the scene id; if the
            // sender is not a scene entry, scene stays null and the id passed is null.
            RmpScene scene = null;
            try
            {
                scene = (sender as DashboardSceneEntry).value;
                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.SINGLE_PROJECT_VIEW);
            }
            catch (global::Studio2.Scripts.Exceptions.ErrorCodeException e2)
            {
                // Errors that already carry an error code are shown unchanged, while any other
                // exception is wrapped as a scene-loading error for the popup.
                ErrorPopupPanel.ShowMessage(e2, transform);
            }
            catch (Exception e3)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(scene?.scene_id, e3), transform);
            }
        }

        private async void StudioUIManager_onSceneThumbnailUpdated(object sender, SceneId sceneId)
        {
            // SingleOrDefault throws if two tiles share the scene id; when no tile matches,
            // nothing happens.
            var sceneEntry = entries.SingleOrDefault(scene => scene.value.scene_id == sceneId);
            if (sceneEntry != null)
                await sceneEntry.UpdateSceneThumbnail();
        }

        /// <summary>
        /// Stores the flags for future entries and pushes them to the tiles that already exist.
        /// </summary>
        public void SetMetadataToShow(bool showProjectName, bool showCreatedByName)
        {
            _showProjectName = showProjectName;
            _showCreatedByName = showCreatedByName;
            foreach (var entry in entries)
            {
                entry.SetShowProjectName(_showProjectName);
                entry.SetShowCreatedByName(_showCreatedByName);
            }
        }
    }
}
