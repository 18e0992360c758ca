/*
 * Keeps the dashboard's recent-scenes list in step with the dashboard API and feeds it to the
 * entry instancer that shows it. Awake subscribes to dashboard data loads, scene and project add
 * and delete events, thumbnail updates, panel selection and the show-own-scenes-only preference,
 * then binds _recentScenes as the data source. OnDestroy removes the same subscriptions. Each data
 * change rebuilds the list from GetAllScenes, reapplies the filter rule and raises onValueChanged
 * so bound UI refreshes. Instanced entries are wired to open their scene through
 * StudioRuntimeUnity.OpenScene, and failures are shown in an error popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Persistence.Notifications;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.ContextMenuView;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using StudioRuntimes.FileAPI.Dashboard;
using UnityEngine;
using UnityEngine.Events;
using Serilog;
using StudioRuntimes.Login;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardRecentEntriesSceneManager : EntryGenericInstancer<DashboardSceneEntry>, ISerializedProperty
    {
        /// <summary>
        /// The instancer's data source. Every add, delete or load event clears and refills it, so
        /// the scene or project carried by the event is not used.
        /// </summary>
        private readonly EventList<RmpScene> _recentScenes = new EventList<RmpScene>();
        
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;
        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;

        /// <summary>
        /// Created in Awake from the filter rule. When the number of children that fit the viewport
        /// changes, it triggers a refilter so the new limit is applied.
        /// </summary>
        private LimitActiveChildrenInViewport _limitActiveChildren;
        private Serilog.ILogger _logger;
        
        public event EventHandler onValueChanged;
        /// <summary>
        /// Counts the data source list, not the instanced entries, so it reflects scenes that are
        /// filtered out as well.
        /// </summary>
        public bool HasScenes => _recentScenes.Count > 0;
        /// <summary>
        /// Set only when dashboard data loads, from the logged-in user's canCreate flag, and false
        /// before that.
        /// </summary>
        public bool CanAddScenes { get; private set; }
        public bool ShowOwnScenesOnly => StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;

        /// <summary>
        /// Inverse of ShowOwnScenesOnly, so entries show the creator's name only when scenes by
        /// others may be listed.
        /// </summary>
        private bool ShowCreatedByName => !StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardRecentEntriesSceneManager>().WithUnityContext(this);
            // Fails fast with InvalidOperationException when the configured filter rule does not
            // implement IMaxInstancedElementsRule, because the viewport limiter below needs it.
            var filterRule = FilterRule as IMaxInstancedElementsRule;
            if (filterRule == null)
            {
                throw new InvalidOperationException($"Filter rule is {FilterRule.GetType().Name}, expected {typeof(IMaxInstancedElementsRule)}");
            }
            _limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, filterRule);
            _limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
            
            _dashboardAPI.onDashboardDataLoaded += DashboardApi_onDashboardDataLoaded;
            _dashboardAPI.onSceneAdded += DashboardApi_onSceneAdded;
            _dashboardAPI.onSceneDeleted += DashboardApi_onSceneDeleted;
            _dashboardAPI.onProjectAdded += DashboardApi_onProjectAdded;
            _dashboardAPI.onProjectDeleted += DashboardApi_onProjectDeleted;
            StudioUIManager.onSceneThumbnailUpdated += StudioUIManager_onSceneThumbnailUpdated;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged += SelectedDashboardPanelView_onValueChanged;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;
            // The list is still empty here and fills on the first dashboard data load or a manual
            // UpdateRecentScenes.
            SetDataSource(_recentScenes);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Guarded because _limitActiveChildren stays null if Awake threw before creating it.
            if (_limitActiveChildren != null)
            {
                _limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
                _limitActiveChildren.Dispose();
            }
            _dashboardAPI.onDashboardDataLoaded -= DashboardApi_onDashboardDataLoaded;
            _dashboardAPI.onSceneAdded -= DashboardApi_onSceneAdded;
            _dashboardAPI.onSceneDeleted -= DashboardApi_onSceneDeleted;
            _dashboardAPI.onProjectAdded -= DashboardApi_onProjectAdded;
            _dashboardAPI.onProjectDeleted -= DashboardApi_onProjectDeleted;
            StudioUIManager.onSceneThumbnailUpdated -= StudioUIManager_onSceneThumbnailUpdated;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanelView_onValueChanged;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
        }

        /// <summary>
        /// Runs as async void, so the instancer does not wait for Initialize. The open handler is
        /// attached before initialization, so the entry can raise it as soon as it exists.
        /// </summary>
        protected override async void OnEntryToBeCreated(DashboardSceneEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onSceneOpen += Entry_onSceneOpen;
            
            await entry.Initialize(_logger, _dashboardAPI, _teamAPI, _internetConnectivityManager, _loginAPI.user, true, ShowCreatedByName);
        }

        /// <summary>
        /// Mirrors OnEntryToBeCreated by detaching the open handler, then raises onValueChanged so
        /// bound UI notices that an entry left.
        /// </summary>
        protected override void OnEntryToBeDestroyed(DashboardSceneEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSceneOpen -= Entry_onSceneOpen;
            
            RaiseOnValueChanged();
        }

        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The ContextMenu attribute makes this callable from the component's menu in the Unity
        /// inspector.
        /// </summary>
        [ContextMenu("UpdateScenes")]
        public void UpdateRecentScenes()
        {
            // All add, delete and data-loaded handlers funnel here. The list is replaced wholesale
            // from GetAllScenes(true), then filtered and announced.
            _recentScenes.Clear();
            _recentScenes.AddRange(_dashboardAPI.GetAllScenes(true));
            FilterAndRaise();
        }

        public void SetSelectedPanel(DashboardPanelsEnum enumValue)
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(enumValue);
            RaiseOnValueChanged();
        }

        public void OpenCreateNewScenePanel()
        {
            var panel = FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL);
            panel.OpenCreateUpdateScenePanel(ActionType.CREATE, _loginAPI.user);
        }
        
        /// <summary>
        /// Flips and saves the persisted preference. Entry updates and refiltering happen in
        /// ShowOwnScenesOnly_onValueChanged, not here.
        /// </summary>
        public void ToggleShowOwnScenesOnly()
        {
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value = !StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;
            StudioRuntimeUnity.playerPrefs.Save();
        }
        

        /// <summary>
        /// Filters before notifying, so listeners see the updated entries.
        /// </summary>
        private void FilterAndRaise()
        {
            FilterDataSource();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only refilters and raises no onValueChanged, because the underlying list is unchanged.
        /// </summary>
        private void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int e)
        {
            FilterDataSource();
        }

        /// <summary>
        /// Searches only the instanced entries, so a thumbnail update for a scene that is filtered
        /// out or beyond the viewport limit is ignored.
        /// </summary>
        private async void StudioUIManager_onSceneThumbnailUpdated(object sender, SceneId sceneId)
        {
            var scene = entries.FirstOrDefault(scene => scene.value.scene_id == sceneId);
            if (scene != null)
            {
                await scene.UpdateSceneThumbnail();
            }
        }

        private async void Entry_onSceneOpen(object sender, EventArgs e)
        {
            // Declared outside the try so the generic catch can still report the scene id. It is
            // null when the sender check failed, which yields a LoadingSceneException with a null
            // id.
            RmpScene scene = null;
            try
            {
                if (!(sender is DashboardSceneEntry entry))
                {
                    throw new ArgumentException($"{nameof(sender)} is not a valid {nameof(DashboardSceneEntry)}");
                }

                scene = entry.value;
                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.HOME_RECENT_SCENES);
            }
            catch (ErrorCodeException error)
            {
                // An ErrorCodeException already carries its code and is shown as is. Any other
                // exception is wrapped as a scene-loading failure.
                ErrorPopupPanel.ShowMessage(error, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(scene?.scene_id, exception), transform);
            }
        }
        
        private void ProjectSceneManager_onEntryUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }
        
        private void DashboardApi_onProjectAdded(object sender, RmpProject e)
        {
            UpdateRecentScenes();
        }

        private void DashboardApi_onProjectDeleted(object sender, RmpProject e)
        {
            UpdateRecentScenes();
        }

        private void DashboardApi_onSceneAdded(object sender, RmpScene e)
        {
            UpdateRecentScenes();
        }

        private void DashboardApi_onSceneDeleted(object sender, RmpScene e)
        {
            UpdateRecentScenes();
        }

        private void DashboardApi_onDashboardDataLoaded(object sender, EventArgs e)
        {
            // The create permission is re-read from the user on each dashboard load, before the
            // list is rebuilt.
            CanAddScenes = _loginAPI.user.canCreate;
            UpdateRecentScenes();
        }

        private void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum panel)
        {
            // Refilters only when the Recent panel becomes selected. Switching to any other panel
            // leaves this list untouched.
            if (panel== DashboardPanelsEnum.Recent)
            {
                FilterAndRaise();
            }
        }

        private void ShowOwnScenesOnly_onValueChanged(object sender, bool e)
        {
            // Entries created later get the flag through Initialize, so only the entries that
            // already exist need updating here before the refilter and notify.
            var showCreatedByName = ShowCreatedByName;
            foreach (var entry in entries)
            {
                entry.SetShowCreatedByName(showCreatedByName);
            }
            FilterAndRaise();
        }
    }
}
