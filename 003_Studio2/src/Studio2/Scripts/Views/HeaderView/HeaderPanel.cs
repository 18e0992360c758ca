/*
 * Backs the studio header bar with state and actions: the active project, scene and clip names,
 * the team's plan and asset count, the current canvas and presentation mode, and the two context
 * menus. Awake subscribes to the scene presenter, dashboard API, commercial manager and UI context
 * events, and OnDestroy removes exactly the same handlers. Each handler caches what it received
 * and calls RaiseOnValueChanged, so the header's properties are read from fields rather than
 * recomputed from the services. When dashboard data first arrives, it chooses between the update
 * prompt and the what's-new and terms-of-use prompts. Terms acceptance is stored as a version
 * string in the Windows registry.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.Popups;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Helper;
using Entities.Persistence.Notifications;
using Serilog;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView
{
    /// <summary>
    /// Handlers run on whatever thread raises the events. The async void methods let exceptions
    /// outside UpdateNumberOfAssets' try block escape unobserved by callers.
    /// </summary>
    public class HeaderPanel : SerializedPropertyBase
    {
        // Home Context Menu
        [SerializeField] private RightClickContextMenu _homeContextMenu;

        // Scene Context Menu
        [SerializeField] private RightClickContextMenu _activeSceneContextMenu;

        /// <summary>
        /// Set only by MainStudioCanvas_onValueChanged, so it keeps its default value until the
        /// first canvas change after Awake.
        /// </summary>
        private MainStudioCanvas _currentStudioCanvas;
        private IStudioScene _activeScene;

        /// <summary>
        /// Resolved from the dashboard API when a scene loads and cleared when the presenter
        /// reports a null scene. The scene-only actions below depend on it.
        /// </summary>
        private RmpScene _loadedScene;
        private RmpProject _loadedProject;

        private UIClip _activeClip;

        /// <summary>
        /// Team asset count shown in the header. It is set to 0 when offline or when the fetch
        /// fails, and keeps its old value when counting is hidden or no team is selected.
        /// </summary>
        private int _numberOfAssetsStored;
        /// <summary>
        /// Cached when a scene loads, from the dashboard API's permission check for the current
        /// user. It enables the Rename and Delete menu items.
        /// </summary>
        private bool _canModifyDeleteScene;
        private RmpPlanType _studioTeamPlanType;

        /// <summary>
        /// Expression-bodied, so it reads the UI context's variable each time. Awake and OnDestroy
        /// therefore attach and detach on the same object.
        /// </summary>
        private IEventVariable<DashboardPanelsEnum> _selectedDashboardPanel =>
            StudioUIManager.uiContextManager.selectedDashboardPanelView;
        /// <summary>
        /// Compared against the stored registry value by HasAcceptedCurrentLicense and written back
        /// on acceptance. Raising it re-prompts users whose stored version is lower.
        /// </summary>
        private const string AcceptedLicenseVersion = "2.0.1";
        private const string LicensePublisher = "Jalvorix Electronics ApS";
        private const string LicenseProductName = "Jalvorix Studio";
        private const string LicenseRegistryValueName = "LicenseVersion";

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;

        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;

        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private readonly EventVariable<Entities.Animator.WorldAnimatorController> _worldAnimationControllerEventVariable;
        private Serilog.ILogger _logger;
        /// <summary>
        /// Same test as IsSceneCanvasShown but for the dashboard. The `is` constant pattern on an
        /// enum behaves like `==`.
        /// </summary>
        public bool IsDashboardCanvasShown => _currentStudioCanvas is MainStudioCanvas.Dashboard;

        public bool IsDashboardHomeShown =>
            _currentStudioCanvas == MainStudioCanvas.Dashboard &&
            _selectedDashboardPanel.Value == DashboardPanelsEnum.Home;

        public bool IsSceneCanvasShown => _currentStudioCanvas == MainStudioCanvas.Scene;
        public bool IsSceneLoaded => _loadedScene != null;
        public bool ShowStarterPlanUpsell => _studioTeamPlanType == RmpPlanType.STARTER;

        /// <summary>
        /// Mirrors the UI context's presentation flag, updated only through
        /// IsInPresentationMode_onValueChanged.
        /// </summary>
        public bool IsInPresentationMode { get; private set; }
        protected override void Awake()
        {
            base.Awake();
            // The logger is created before any subscription, so UpdateNumberOfAssets can log
            // errors even when the seeding call below fails.
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<HeaderPanel>().WithUnityContext(this);
            _selectedDashboardPanel.onValueChanged += SelectedDashboardPanel_onValueChanged;
            _homeContextMenu.onContextMenuOpen += ContextMenu_onContextMenuOpen;
            _activeSceneContextMenu.onContextMenuOpen += ActiveSceneContextMenu_onContextMenuOpen;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            _commercialManager.onAssetChanged += CommercialManager_onAssetChanged;
            // Seeds plan type and asset count from the current entitlements, because the
            // entitlements event only fires on later changes. The method is async void, so Awake
            // continues before the count arrives. A null result would fail at
            // entitlements.PlanType.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onSceneUpdated += DashboardAPI_onSceneUpdated;
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            StudioUIManager.onUserAvatarUpdated += StudioUIManager_onUserAvatarUpdated;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged += MainStudioCanvas_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            // The shortcut id string must match the one used in OnDestroy, or the handler stays
            // registered after this panel is destroyed.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-to-dashboard",
                SwitchToDashboardHomePanel);
        }

        /// <summary>
        /// Every subscription made in Awake is removed here. A handler added to one list must be
        /// added to the other, or the singletons and static events keep this destroyed object
        /// alive.
        /// </summary>
        private void OnDestroy()
        {
            _selectedDashboardPanel.onValueChanged -= SelectedDashboardPanel_onValueChanged;
            _homeContextMenu.onContextMenuOpen -= ContextMenu_onContextMenuOpen;
            _activeSceneContextMenu.onContextMenuOpen -= ActiveSceneContextMenu_onContextMenuOpen;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
            _commercialManager.onAssetChanged -= CommercialManager_onAssetChanged;
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onSceneUpdated -= DashboardAPI_onSceneUpdated;
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            StudioUIManager.onUserAvatarUpdated -= StudioUIManager_onUserAvatarUpdated;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged -= MainStudioCanvas_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("go-to-dashboard",
                SwitchToDashboardHomePanel);
        }

        private void SelectedDashboardPanel_onValueChanged(object sender, DashboardPanelsEnum e)
        {
            RaiseOnValueChanged();
        }

        private void ContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            // The home menu gets its extra items only while the hidden scene options are visible.
            // Otherwise the menu is left untouched.
            if (!HideFeaturesManager.hiddenSceneOptions.isVisible.Value)
            {
                return;
            }

            _homeContextMenu.AddDividerLine("Motion Engine");
            // The label reflects the driver state when the menu opens, but the action checks
            // IsDeviceDriverRunning again when clicked, so it acts on the current state even if
            // the state changed in between.
            _homeContextMenu.AddMenuItem(new ContextMenuItem(
                _jalvorixDeviceManager.MotionEngine.IsDeviceDriverRunning
                    ? "Stop/Restart Device Service"
                    : "Start Device Service",
                () =>
                {
                    if (_jalvorixDeviceManager.MotionEngine.IsDeviceDriverRunning)
                        _jalvorixDeviceManager.MotionEngine.StopDeviceDriver();
                    else
                        _jalvorixDeviceManager.MotionEngine.StartDeviceDriver();
                }));
        }

        private void ActiveSceneContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            // The first item depends on the canvas. On the scene canvas it toggles presentation
            // mode. Elsewhere it offers to open the scene canvas.
            if (StudioUIManager.uiContextManager.mainStudioCanvas.Value == MainStudioCanvas.Scene)
            {
                var presentationModeText = StudioUIManager.uiContextManager.isInPresentationMode.Value
                    ? "Exit presentation mode"
                    : "Enter presentation mode";

                _activeSceneContextMenu.AddMenuItem(new ContextMenuItem(presentationModeText,
                    () => StudioUIManager.uiContextManager
                        .TogglePresentationMode()));
            }
            else
            {
                _activeSceneContextMenu.AddMenuItem(
                    new ContextMenuItem("View scene", GoToSceneCanvas));
            }

            _activeSceneContextMenu.AddMenuItem(new ContextMenuItem("Close scene", CloseActiveScene));
            _activeSceneContextMenu.AddDividerLine();
            // The third ContextMenuItem argument enables or disables the item. Rename and Delete
            // follow the cached permission, and Copy follows the user's create right.
            _activeSceneContextMenu.AddMenuItem(
                new ContextMenuItem("Rename scene", OpenRenameScenePanel, _canModifyDeleteScene));
            _activeSceneContextMenu.AddMenuItem(new ContextMenuItem("Copy scene", OpenCopyScenePanel,
                _loginAPI.user.canCreate));
            _activeSceneContextMenu.AddMenuItem(new ContextMenuItem("Delete scene", DeleteActiveScene,
                _canModifyDeleteScene));
            _activeSceneContextMenu.AddDividerLine();
            _activeSceneContextMenu.AddMenuItem(new ContextMenuItem("Copy scene ID to clipboard",
                CopySceneIdToClipboard));

            if (HideFeaturesManager.hiddenSceneOptions.isVisible.Value)
            {
                _activeSceneContextMenu.AddDividerLine("Debug options");
                // Saving is disabled when no scene is active, so the lambda never receives a null
                // scene from this menu.
                _activeSceneContextMenu.AddMenuItem(new ContextMenuItem("Save active scene world to file",
                    () => StudioRuntimeUnity.SaveSceneWorldToFile(_activeScene), _activeScene != null));
                // The toggle assigns the negation of isRendering3DLines. This relies on the
                // variable converting implicitly to bool on the right-hand side.
                _activeSceneContextMenu.AddMenuItem(new ContextMenuItem(
                    StudioUIManager.config.isRendering3DLines.Value
                        ? "Disable 3D lines"
                        : "Enable 3D lines",
                    () => StudioUIManager.config.isRendering3DLines.Value =
                        !StudioUIManager.config.isRendering3DLines));
            }
        }

        /// <summary>
        /// For a non-null scene, it looks up the dashboard scene, the permission and the project by
        /// ids. For null, it clears every cached scene field, including the active clip, so
        /// MainName and SecondaryName fall back to empty or null.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene activeScene)
        {
            _activeScene = activeScene;
            if (_activeScene != null)
            {
                _loadedScene = _dashboardAPI.GetSceneFromId(_activeScene.projectId, _activeScene.sceneId);
                _canModifyDeleteScene = _dashboardAPI.CanModifyOrDeleteAsset(_loginAPI.user, _loadedScene);
                // List.Find returns null when no project matches, leaving MainName without its
                // project prefix.
                _loadedProject = _dashboardAPI.dashboardData.projects.Find(x => x.project_id == _activeScene.projectId);
            }
            else
            {
                _loadedScene = null;
                _canModifyDeleteScene = false;
                _loadedProject = null;
                _activeScene = null;
                _activeClip = null;
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// async void because event handlers must return void. Failures inside UpdateNumberOfAssets
        /// are caught there.
        /// </summary>
        private async void CommercialManager_onAssetChanged(object sender, EventArgs e)
        {
            await UpdateNumberOfAssets();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        private void MainStudioCanvas_onValueChanged(object sender, MainStudioCanvas mainStudioCanvas)
        {
            _currentStudioCanvas = mainStudioCanvas;
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool isInPresentationMode)
        {
            IsInPresentationMode = isInPresentationMode;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// An update that is available and not skipped takes precedence: what's new and the terms
        /// prompt are then deferred to a later load. The handler removes itself from the sender, so
        /// it runs once per dashboard API instance.
        /// </summary>
        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            IsNewStudioVersionAvailable = StudioUpdateManager.Instance.NewVersionAvailable;

            // WasVersionSkipped is checked against the offered version, so skipping one version
            // still prompts again for a newer one.
            if (IsNewStudioVersionAvailable && !StudioRuntimeUnity.playerPrefs.StudioVersionChecks.WasVersionSkipped(StudioUpdateManager.Instance.NewVersionInfo.Version))
            {
                FloatingPanel.Open(FloatingPanelIdentity.STUDIO_UPDATE_PANEL);
            }
            else
            {
                if (StudioRuntimeUnity.playerPrefs.StudioVersionChecks.ShouldDisplayWhatsNew)
                {
                    FloatingPanel.Open(FloatingPanelIdentity.WHATS_NEW_PANEL_V2);
                    // Cleared right after opening, so the what's-new panel appears once per flag
                    // set.
                    StudioRuntimeUnity.playerPrefs.StudioVersionChecks.ShouldDisplayWhatsNew = false;
                }

                if (ShouldPromptTermsOfUse())
                {
                    var termsPanel = FloatingPanel.Get<AcceptTermsOfUsePopupPanel>(FloatingPanelIdentity
                        .ACCEPT_TERMS_OF_USE_PANEL);
                    // Unsubscribing before subscribing keeps exactly one handler attached, even
                    // when this branch runs again for another dashboard API.
                    termsPanel.AcceptTermsOfUseRequested -= OnAcceptTermsOfUseRequested;
                    termsPanel.AcceptTermsOfUseRequested += OnAcceptTermsOfUseRequested;
                    termsPanel.OpenFloatingPanel();
                }
            }

            if (sender is IDashboardAPI dashboardAPI)
            {
                dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Runs only after ShouldPromptTermsOfUse returned true, which already required registry
        /// support. Acceptance is written to the current-user hive only, never to LocalMachine.
        /// </summary>
        private void OnAcceptTermsOfUseRequested(object sender, EventArgs e)
        {
            if (sender is AcceptTermsOfUsePopupPanel termsPanel)
            {
                termsPanel.AcceptTermsOfUseRequested -= OnAcceptTermsOfUseRequested;
            }

            WindowsRegistry.WriteString(
                WindowsRegistry.Hive.CurrentUser,
                GetLicenseRegistrySubKey(),
                LicenseRegistryValueName,
                AcceptedLicenseVersion);
        }

        private void StudioUIManager_onUserAvatarUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Refreshes only when the updated scene is the one shown, compared with `==`, so edits to
        /// other scenes do not redraw the header.
        /// </summary>
        private void DashboardAPI_onSceneUpdated(object sender, RmpScene e)
        {
            if (_loadedScene != null && _loadedScene == e)
            {
                RaiseOnValueChanged();
            }
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            _activeClip = args.ActiveUIClip;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Builds a breadcrumb prefix. With project "P", scene "S" and an active clip it returns "P
        /// / S / ". Without a clip it returns "P / ". The scene name appears only when a clip is
        /// active, because SecondaryName then shows the clip instead.
        /// </summary>
        public string MainName
        {
            get
            {
                var name = "";
                if (_loadedProject != null)
                {
                    name = name + _loadedProject.name + " / ";
                }

                if (_activeClip != null)
                {
                    name = name + _loadedScene.name + " / ";
                }

                return name;
            }
        }

        /// <summary>
        /// Prefers the clip name and falls back to the scene name. It is null when neither is set.
        /// </summary>
        public string SecondaryName => _activeClip?.Name ?? _loadedScene?.name;

        public string AssetsStoredString => $"Total team assets: {_numberOfAssetsStored}";

        public Texture2D UserIcon => StudioUIManager.GetLoggedInUserAvatar();

        public bool IsNewStudioVersionAvailable { get; private set; }

        /// <summary>
        /// Opens the generic paywall and passes a source tag naming the header button.
        /// </summary>
        public void UpgradeStudioPlan()
        {
            FloatingPanel.Get<Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows.GenericPaywallFloatingPanel>(FloatingPanelIdentity
                    .COMMERCIAL_FLOWS_GENERIC_MODAL)
                .SetPaywallTypeAndOpen(Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows.GenericPaywallTypes.GENERIC,
                    "header_upgrade_button");
        }

        /// <summary>
        /// Leaving for the dashboard pauses the world animation controller first. The
        /// null-conditional skips the pause when no controller is set.
        /// </summary>
        public void SwitchMainStudioCanvas(MainStudioCanvas enumValue)
        {
            if (enumValue == MainStudioCanvas.Dashboard)
            {
                _worldAnimationControllerEventVariable.Value?.Pause();
            }

            StudioUIManager.uiContextManager.SetMainStudioCanvas(enumValue);
        }

        /// <summary>
        /// Unlike the keyboard shortcut, this always selects the Home panel, even when switching
        /// canvases.
        /// </summary>
        public void GoToDashboardHome()
        {
            SwitchMainStudioCanvas(MainStudioCanvas.Dashboard);
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);
        }

        public void GoToSceneCanvas()
        {
            SwitchMainStudioCanvas(MainStudioCanvas.Scene);
        }

        public void CloseActiveScene()
        {
            // Closes by the scene manager's active id rather than the cached _loadedScene, so it
            // works even if the dashboard lookup found nothing.
            StudioRuntimeUnity.CloseScene(_sceneManager.activeSceneId);
        }

        public void OpenStudioSettings()
        {
            FloatingPanel.Open(FloatingPanelIdentity.STUDIO_SETTINGS_PANEL);
        }

        public void OpenStudioUpdatePanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.STUDIO_UPDATE_PANEL);
        }

        /// <summary>
        /// Never prompts where the registry is unsupported. It checks CurrentUser, then
        /// LocalMachine, skipping hives without a readable value. Any hive holding a current-enough
        /// version suppresses the prompt, and it prompts only when none does.
        /// </summary>
        private bool ShouldPromptTermsOfUse()
        {
            if (!WindowsRegistry.IsSupported)
            {
                return false;
            }

            var subKey = GetLicenseRegistrySubKey();
            var hives = new[]
            {
                WindowsRegistry.Hive.CurrentUser,
                WindowsRegistry.Hive.LocalMachine
            };

            foreach (var hive in hives)
            {
                if (!WindowsRegistry.TryReadString(
                    hive,
                    subKey,
                    LicenseRegistryValueName,
                    out var acceptedVersion))
                {
                    continue;
                }

                if (HasAcceptedCurrentLicense(acceptedVersion))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With stored "2.1" against "2.0.1", both parse and 2.1 &gt;= 2.0.1, so it returns true.
        /// Stored "2.0.0" returns false. A stored "2" fails Version.TryParse, which needs at least
        /// major.minor, so the ordinal equality test decides and returns false.
        /// </summary>
        private static bool HasAcceptedCurrentLicense(string acceptedVersion)
        {
            if (Version.TryParse(acceptedVersion, out var parsedAccepted) &&
                Version.TryParse(AcceptedLicenseVersion, out var parsedCurrent))
            {
                return parsedAccepted >= parsedCurrent;
            }

            return string.Equals(acceptedVersion, AcceptedLicenseVersion, StringComparison.Ordinal);
        }

        private static string GetLicenseRegistrySubKey()
        {
            // Non-production environments get their own key, so acceptance in one environment does
            // not carry over to another. Any other environment value yields an empty suffix.
            var environmentSuffix = Studio2Environment.Environment switch
            {
                AuthEnvironment.DEV => "Dev",
                AuthEnvironment.DEV_RELEASE => "DevRelease",
                AuthEnvironment.STAGING => "Staging",
                _ => string.Empty
            };

            var productName = string.IsNullOrEmpty(environmentSuffix)
                ? LicenseProductName
                : $"{LicenseProductName} {environmentSuffix}";

            // For STAGING this yields Software\LicensePublisher\LicenseProductName Staging, using
            // the constants' values. With an empty suffix the product name has no trailing space.
            return $@"Software\{LicensePublisher}\{productName}";
        }

        private void SwitchToDashboardHomePanel()
        {
            // The shortcut does nothing while the UI context reports that this action is blocked.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false)) return;

            if (StudioUIManager.uiContextManager.mainStudioCanvas.Value == MainStudioCanvas.Dashboard)
            {
                // Already on the dashboard, the shortcut moves to Home. From another canvas, it
                // only switches canvas and keeps the previously selected dashboard panel.
                StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);
            }
            else
            {
                _worldAnimationControllerEventVariable.Value?.Pause();
                StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
            }
        }

        private void CopySceneIdToClipboard()
        {
            // Each scene action requires a loaded scene and throws otherwise. The menu items
            // calling them are added even when no scene is loaded.
            if (_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            // Copies the raw id value. The notification interpolates scene_id itself, so its text
            // depends on that type's ToString.
            GUIUtility.systemCopyBuffer = _loadedScene.scene_id?.Value;
            NotificationSystem.Log($"Scene ID ({_loadedScene.scene_id}) copied to clipboard");
        }

        private void OpenRenameScenePanel()
        {
            if (_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            FloatingPanel.Get<Assets.Studio2.Scripts.Views.UI.DashboardView.UI.CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity
                    .CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(Assets.Studio2.Scripts.Views.UI.DashboardView.UI.ActionType.EDIT, _loginAPI.user, _loadedScene);
        }

        private void OpenCopyScenePanel()
        {
            if (_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            FloatingPanel.Get<Assets.Studio2.Scripts.Views.UI.DashboardView.UI.CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity
                    .CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(Assets.Studio2.Scripts.Views.UI.DashboardView.UI.ActionType.COPY, _loginAPI.user, _loadedScene);
        }

        private void DeleteActiveScene()
        {
            if (_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            // Removal is delegated to the dashboard presenter. This panel's cached scene is
            // cleared only if a later scene-loaded event reports null.
            DashboardPresenter.instance.RequestRemoveScene(_loadedScene);
        }

        /// <summary>
        /// The plan type is set before the await, so ShowStarterPlanUpsell reflects the new plan
        /// even while the count is still loading.
        /// </summary>
        private async void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            _studioTeamPlanType = entitlements.PlanType;
            await UpdateNumberOfAssets();
            RaiseOnValueChanged();
        }

        private async Task UpdateNumberOfAssets()
        {
            // Returns without raising a change when counting is hidden or no team is selected,
            // leaving the last count in place.
            if (!HideFeaturesManager.assetCount.isVisible.Value || _teamAPI.selectedTeamId == null)
            {
                return;
            }

            try
            {
                // Offline, the count is shown as 0 rather than attempting the request.
                if (_internetConnectivityManager.hasInternetConnectivity)
                {
                    _numberOfAssetsStored =
                        (await _commercialManager.GetTeamAssetCount(_teamAPI.selectedTeamId)).asset_count;
                }
                else
                {
                    _numberOfAssetsStored = 0;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to get asset count for {TeamID}}", _teamAPI.selectedTeamId);
                _numberOfAssetsStored = 0;
            }

            // Raised after every completed refresh, including offline and failed ones, so the
            // header text always matches the field.
            RaiseOnValueChanged();
        }
    }
}
