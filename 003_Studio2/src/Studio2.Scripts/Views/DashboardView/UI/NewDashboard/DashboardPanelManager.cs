/*
 * Bindable state for the dashboard. Awake subscribes to login, team, entitlement, project,
 * connectivity and selected-panel events and two keyboard shortcuts, and OnDestroy removes the
 * same ones. Handlers copy incoming values into properties and call RaiseOnValueChanged so
 * bindings re-read. Most flags are computed on read from the selected panel, held by the shared UI
 * context manager. Availability checks the offline, syncing and public-test lists in that order.
 */
using System;
using System.Collections.Generic;
using JalvorixSession.models;
using GarmeDor.models;
using Serilog;
using ILogger = Serilog.ILogger;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using Entities.Extensions;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using UnityEngine;
using Studio2.Scripts.Views.LibraryView;
using Entities.Abstractions.Helper;
using Studio2.Scripts.DependencyInjection;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardPanelManager : SerializedPropertyBase
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)] readonly ILoginAPI _loginAPI;
        [StudioInject(StudioInjectionKey.TeamAPI)] readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.ICommercialManager)] readonly ICommercialManager _commercialManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)] readonly IDashboardAPI _dashboardAPI;
        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)] readonly IInternetConnectivityManager _internetConnectivityManager;

        /// <summary>
        /// Panels that show the refresh button.
        /// </summary>
        readonly List<DashboardPanelsEnum> _refreshButtonViews = new List<DashboardPanelsEnum>(){
                DashboardPanelsEnum.Home,
                DashboardPanelsEnum.Projects,
                DashboardPanelsEnum.SingleProject,
                DashboardPanelsEnum.Samples
        };

        /// <summary>
        /// Panels usable while offline.
        /// </summary>
        readonly List<DashboardPanelsEnum> _offlinePanelViews = new List<DashboardPanelsEnum>
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject
        };

        /// <summary>
        /// Panels usable when the team's plan disables syncing.
        /// </summary>
        readonly List<DashboardPanelsEnum> _disabledSyncingViews = new List<DashboardPanelsEnum>
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject,
            DashboardPanelsEnum.TeamLibrary,
            DashboardPanelsEnum.MotionLibrary
        };

        /// <summary>
        /// Panels usable on a public test environment.
        /// </summary>
        readonly List<DashboardPanelsEnum> _publicTestEnvironmentViews = new List<DashboardPanelsEnum>
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject,
            DashboardPanelsEnum.Samples
        };

        bool _syncingDisabled;

        ILogger _logger;
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<DashboardPanelManager>().WithUnityContext(this);

            _loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout += LoginAPI_onUserLogout;

            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;

            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Applies current entitlements at once, since the handler only runs on later changes.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            _dashboardAPI.onProjectAdded += DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted += DashboardAPI_onProjectDeleted;

            _internetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            // Seeds the offline flag from the current state for the same reason.
            IsConnectionOffline = !_internetConnectivityManager.hasInternetConnectivity;

            selectedDashboardPanel.onValueChanged += SelectedDashboardPanelView_onValueChanged;

            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("create-new-scene", OpenCreateNewScenePanel);
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("create-new-project", OpenCreateNewProjectPanel);
        }
        void OnDestroy()
        {
            _loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout -= LoginAPI_onUserLogout;

            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;

            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;

            _dashboardAPI.onProjectAdded -= DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted -= DashboardAPI_onProjectDeleted;

            _internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;

            selectedDashboardPanel.onValueChanged -= SelectedDashboardPanelView_onValueChanged;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("create-new-scene", OpenCreateNewScenePanel);
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("create-new-project", OpenCreateNewProjectPanel);
        }
        void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum selectedDashboardPanel)
        {
            // Any panel other than SingleProject clears the selected project; staying on or
            // returning to SingleProject keeps it.
            if (selectedDashboardPanel != DashboardPanelsEnum.SingleProject)
            {
                StudioUIManager.ClearSelectedProject();
            }

            RaiseOnValueChanged();
        }
        void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
        {
            IsConnectionOffline = !isOnline;
            RaiseOnValueChanged();
        }
        void DashboardAPI_onProjectDeleted(object sender, RmpProject e) => RaiseOnValueChanged();
        void DashboardAPI_onProjectAdded(object sender, RmpProject e) => RaiseOnValueChanged();

        void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            // A team change always resets the view to the dashboard's Home panel.
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);

            TeamName = args.Team.name;

            RaiseOnValueChanged();
        }
        void LoginAPI_onUserLoginSuccess(object sender, StudioUser user)
        {
            UserName = user.displayName;
            UserEmail = user.email;
            // Uses the first space-separated word of the display name: "A B" at 14:00 gives "Good
            // afternoon, A"; a null name gives "Good afternoon, ".
            GreetingsText = GreetingsTextDependingOnLocaltime() + ", " + UserName?.Split(' ')[0];

            // Subscribed per logged-in user and removed on logout, so role changes of that user
            // update the create permissions.
            user.onRoleUpdated += User_onRoleUpdated;

            RaiseOnValueChanged();
        }
        void LoginAPI_onUserLogout(object sender, StudioUser user)
        {
            user.onRoleUpdated -= User_onRoleUpdated;
        }
        void User_onRoleUpdated(object sender, EventArgs e)
        {
            var user = (StudioUser)sender;
            CanAddProjectAndScenes = user.canCreate;

            // Tooltips are null when creating is allowed and name the user's role when it is not.
            CreateProjectButtonTooltipText = CanAddProjectAndScenes ? null : $"Cannot create projects with team role '<b>{user.role}</b>'";
            CreateSceneButtonTooltipText = CanAddProjectAndScenes ? null : $"Cannot create scenes with team role '<b>{user.role}</b>'";

            RaiseOnValueChanged();
        }
        void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // The plan text is the enum's description; the syncing flag feeds IsPanelAvailable.
            TeamPlan = entitlements.PlanType.GetDescription();
            _syncingDisabled = entitlements.DisableSyncing;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Hours 5–11 give morning, 12–17 afternoon, and everything else, including 0–4, evening;
        /// hour 4 gives "Good evening".
        /// </summary>
        string GreetingsTextDependingOnLocaltime()
        {
            var localTime = DateTime.Now.ToLocalTime();

            if (localTime.Hour >= 5 && localTime.Hour < 12) return "Good morning";
            if (localTime.Hour >= 12 && localTime.Hour < 18) return "Good afternoon";

            return "Good evening";
        }

        public IEventVariable<DashboardPanelsEnum> selectedDashboardPanel => StudioUIManager.uiContextManager.selectedDashboardPanelView;
        /// <summary>
        /// The selected panel as its integer enum value.
        /// </summary>
        public int selectedDashboardPanelInt => (int)selectedDashboardPanel.Value;

        public string TeamName { get; private set; }
        public string TeamPlan { get; private set; }
        public string UserName { get; private set; }
        public string UserEmail { get; private set; }
        public string GreetingsText { get; private set; }
        public string CreateProjectButtonTooltipText { get; private set; }
        public string CreateSceneButtonTooltipText { get; private set; }
        /// <summary>
        /// Null when the selected panel is available, otherwise the first reason found.
        /// </summary>
        public string PanelUnavailableText => IsPanelAvailable(selectedDashboardPanel.Value, out var reason) ? null : reason;

        public bool HomePanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Home;
        public bool IsHomeTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Home, out _);

        /// <summary>
        /// SingleProject counts as the Projects tab being selected.
        /// </summary>
        public bool ProjectPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Projects || selectedDashboardPanel.Value == DashboardPanelsEnum.SingleProject;
        public bool IsProjectTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Projects, out _);

        public bool MotionLibraryPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.MotionLibrary;
        public bool IsMotionLibraryTabAvailable => IsPanelAvailable(DashboardPanelsEnum.MotionLibrary, out _);
        
        public bool SamplesPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Samples;
        public bool IsSamplesTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Samples, out _);
        
        public bool TeamLibraryPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.TeamLibrary;
        public bool IsTeamLibraryTabAvailable => IsPanelAvailable(DashboardPanelsEnum.TeamLibrary, out _);

        /// <summary>
        /// Only in a single project the user may modify.
        /// </summary>
        public bool NewSceneButtonAvailable => selectedDashboardPanel.Value == DashboardPanelsEnum.SingleProject && StudioUIManager.config.selectedProject.Value.IsUserModifiable();
        public bool NewProjectButtonAvailable => selectedDashboardPanel.Value == DashboardPanelsEnum.Projects;
        public bool CanAddProjectAndScenes { get; private set; }
        public bool RefreshDataButtonAvailable => _refreshButtonViews.Contains(selectedDashboardPanel.Value);
        public bool IsConnectionOffline { get; private set; }
        public bool PanelUnavailable => !string.IsNullOrWhiteSpace(PanelUnavailableText);

        public void OpenCreateNewProjectPanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateProjectPanel(ActionType.CREATE, _loginAPI.user, null);
        }
        public void OpenCreateNewScenePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(ActionType.CREATE, _loginAPI.user, null, StudioUIManager.config.selectedProject.Value?.project_id?.Value);
        }

        public void SetSelectedPanel(DashboardPanelsEnum enumValue)
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(enumValue);
        }
        public void GoToDashboardHome() => SetSelectedPanel(DashboardPanelsEnum.Home);

        public void OpenMolibDownloadFolder() => LibraryUiManager.OpenDownloadFolderPath();

        /// <summary>
        /// The first failing check wins. Offline with syncing disabled on TeamLibrary gives "Not
        /// available while offline", since TeamLibrary is missing from the offline list. Online
        /// with syncing disabled, MotionLibrary passes the syncing check. On a public test
        /// environment it then fails, because MotionLibrary is not in that list.
        /// </summary>
        bool IsPanelAvailable(DashboardPanelsEnum panel, out string reason)
        {
            reason = null;
            if (IsConnectionOffline && !_offlinePanelViews.Contains(panel))
            {
                reason = "Not available while offline";
            }
            else if (_syncingDisabled && !_disabledSyncingViews.Contains(panel))
            {
                reason = "Only available with cloud syncing enabled";
            }
            else if (_commercialManager.IsPublicTestEnvironment && !_publicTestEnvironmentViews.Contains(panel))
            {
                reason = "Not available on Public Test environments";
            }

            // Available exactly when no check set a reason.
            return string.IsNullOrWhiteSpace(reason);
        }
    }
}
