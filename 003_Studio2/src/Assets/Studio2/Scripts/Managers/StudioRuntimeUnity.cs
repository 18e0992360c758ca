/*
 * Boots the desktop runtime as a Unity component, exposes it through static accessors, reacts to
 * its events and controls application shutdown. Awake hooks Unity's log callbacks. A caller then
 * runs InitializeCore (paths, metrics, Serilog, player prefs, Mixpanel, quit hook), then
 * CreateInternetConnectivityManagerAsync, then InitializeRuntime, which builds the WiFi and USB
 * managers, creates the private static studio runtime and subscribes to its events. Until
 * InitializeRuntime has assigned studio, most static accessors return null because they read
 * through it. Settings changes restart the matching listeners, scene helpers wrap open, close,
 * copy and sync, and quitting is held back until analytics are flushed or a fixed timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary.Interfaces;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Abstractions.Remote;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Components;
using Entities.Connection;
using Entities.Extensions;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Notifications;
using Entities.Persistence.Serializer;
using EntitiesExporters;
using EntitiesExporters.Export;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using DorvaTix;
using DorvaTix.Profilers;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using Jalvorix;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Serilog.Events;
using SFB;
using Studio2.CustomInspector;
using Studio2.Scripts.Controllers;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views;
using Studio2.Scripts.Views.LibraryView;
using Studio2.Scripts.Views.Notifications;
using Studio2.Scripts.Views.SceneView.UI;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.Mixpanel;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Syncing;
using StudioRuntimes.Utilities;
using TaskManagement;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using SystemInfo = Studio2.Scripts.Managers.SystemInfo;
using Transform = UnityEngine.Transform;

/// <summary>
/// Got to handle all starting and loading and return the user back to the login screen or summary
/// </summary>
public class StudioRuntimeUnity : MonoBehaviour, ILogMessageReceiver
{
    /// <summary>
    /// For testing purposes
    /// </summary>
    public static bool isStandaloneUnityScene = false;
    
    /// <summary>
    /// Update calls FireEvents on whatever animator is stored here once per frame, outside
    /// standalone scenes; when it is unset the null-conditional call does nothing.
    /// </summary>
    public static readonly EventVariable<WorldAnimatorController> worldAnimator = new EventVariable<WorldAnimatorController>();
    
    public const string DEFAULT_COMMAND_API_KEY = "1234";

    /// <summary>
    /// Used as the lifetime of the cancellation source in ApplicationQuitSequence, so the exit
    /// handlers and the stored Mixpanel flushes share one budget of this many milliseconds instead
    /// of each getting its own.
    /// </summary>
    private const int APPLICATION_QUIT_TIMEOUT_IN_MILLIS = 2000;

    /// <summary>
    /// Monitor lock taken by Application_wantsToQuit and released only in the finally block of
    /// ApplicationQuitSequence, possibly after several awaits.
    /// </summary>
    private readonly object _applicationQuittingLockObject = new object();

    /// <summary>
    /// Callbacks added by RegisterMessageReceiver; each entry removes itself from this list when
    /// disposed.
    /// </summary>
    private readonly List<LogMessageReceiverEntry> _logMessageReceivers = new List<LogMessageReceiverEntry>();
    
    /// <summary>
    /// Inspector value copied into the static isStandaloneUnityScene in Awake; when true,
    /// InitializeRuntime, Update and OnDestroy skip almost all runtime work.
    /// </summary>
    [SerializeField] bool isStandaloneScene;

    /// <summary>
    /// Raised by RequestTeamChange with the raw team id string before the team is actually
    /// selected, and with a null sender.
    /// </summary>
    public static event EventHandler<string> onChangeTeamRequested;
    /// <summary>
    /// Invoked when the applications quits.
    /// The events will be awaited before the application fully closes
    /// </summary>
    public static event Func<object, EventArgs, Task> onApplicationExit;
    /// <summary>
    /// Raised by CloseScene after the scene is unloaded and the dashboard canvas is shown, with a
    /// null sender.
    /// </summary>
    public static event EventHandler<IStudioScene> onSceneClosed;
    /// <summary>
    /// Invoked when the application is quitting down
    /// </summary>
    public static event EventHandler onApplicationStartedQuitSequence;

    /// <summary>
    /// Loaded from file in InitializeCore; studioSettingsOptions and every settings-driven restart
    /// below read through this, so it must be set before InitializeRuntime runs.
    /// </summary>
    public static StudioPlayerPrefs playerPrefs;
    /// <summary>
    /// Created in InitializeCore and initialized in InitializeMixpanel; many handlers below call it
    /// without a null check, so they assume InitializeCore has completed.
    /// </summary>
    public static IStudioMixPanelTrackingManager mixPanelTrackingManager;
    /// <summary>
    /// Copied from the runtime in InitializeRuntime so OnDestroy can unsubscribe from it even
    /// without going through studio.
    /// </summary>
    public static ISyncFrameworkManager syncFrameworkManager;
    /// <summary>
    /// Set by RequestPhysicsSyncTransformsInNextUpdate and cleared by Update after one
    /// Physics.SyncTransforms call, so several requests in one frame cause a single sync.
    /// </summary>
    private static bool s_shouldSyncTransformsOnNextFrame;

    /// <summary>
    /// Started in InitializeCore, marked failed if the runtime cannot be created, and set to null
    /// by TrackOpenApplicationSuccess so it reports at most once.
    /// </summary>
    internal static OpenApplicationMetric s_openApplicationMetric;
    /// <summary>
    /// Created with this component in InitializeCore and completed and posted during the quit
    /// sequence.
    /// </summary>
    private static LogCountMetric s_logCountMetric;
    /// <summary>
    /// Created in InitializeRuntime after the runtime exists; the quit sequence finishes it only
    /// when it is not null.
    /// </summary>
    private static InternetConnectivityMetric s_internetConnectivityMetric;

    /// <summary>
    /// Assigned in InitializeCore after Serilog is configured; Application_logMessageReceived
    /// checks it for null, while most other methods assume it is already set.
    /// </summary>
    private static Serilog.ILogger s_logger;

    /// <summary>
    /// Holds the same instance as playerPrefs after InitializeCore, so the loaded preferences show
    /// up in the inspector.
    /// </summary>
    [Header("UI Debugging")]
    [SerializeField] StudioPlayerPrefs debugPlayerPrefs;

    [SerializeField] Studio2.Scripts.LoadAllScenes _allScenesLoader;

    /// <summary>
    /// Single runtime instance created by StudioRuntimeFactory in InitializeRuntime and disposed in
    /// OnDestroy; each accessor below forwards to it with null propagation.
    /// </summary>
    private static StudioRuntime studio { get; set; }
    
    /// <summary>
    /// Null until InitializeCore has loaded playerPrefs;
    /// Subscribe/UnsubscribeFromStudioSettingsOptions and the listener start methods all read
    /// through this.
    /// </summary>
    public static StudioSettingsOptions studioSettingsOptions => playerPrefs?.studioSettingsOptions;
    public static ShortcutsManager shortcutsManager => ShortcutsManager.instance;
    /// <summary>
    /// This and the following forwarding properties return null before InitializeRuntime, in
    /// standalone scenes, or when runtime creation threw.
    /// </summary>
    public static IJalvorixDeviceManager JalvorixDeviceManager => studio?.JalvorixDeviceManager;
    public static ISceneManager sceneManager => studio?.sceneManager;
    public static ILibraryAssetDownloader libraryAssetDownloader => studio?.libraryAssetDownloader;
    public static ISceneAssetDownloader sceneAssetDownloader => studio?.sceneAssetDownloader;
    public static ILoginAPI loginAPI => studio?.loginAPI;
    public static ICommercialManager s_CommercialManager => studio?.CommercialManager;
    public static IInfoManager s_InfoManager => studio?.InfoManager;
    public static IPresetsManager s_PresetsManager => studio?.PresetsManager;
    public static IInternetConnectivityManager internetConnectivityManager => studio?.ConnectivityManager;
    public static IRemoteApiDeviceManager remoteApiDeviceManager => studio?.remoteDeviceManager;

    /// <summary>
    /// Assigned only after the persistence system finishes SetupInstance in InitializeMixpanel.
    /// </summary>
    public static IMixpanelEventPublisher mixpanelEventPublisher;
    /// <summary>
    /// Owns the on-disk Mixpanel event store; the quit sequence stops its processor, flushes it
    /// twice and finally disposes it.
    /// </summary>
    private static MixpanelEventPersistenceSystem s_mixpanelPersistenceSystem;

    public static IIncidentManager incidentManager => studio?.incidentManager;
    public static IDashboardAPI dashboardAPI => studio?.dashboardAPI;
    public static ITeamAPI teamAPI => studio?.teamAPI;
    public static IMotionLibraryManager motionLibraryManager => studio?.motionLibraryManager;
    public static IInputPairingManager inputPairingManager => studio?.InputPairingManager;

    /// <summary>
    /// Set from the dataPath argument of InitializeCore; every path property below combines onto
    /// it, and Path.Combine throws on a null argument, so none of them may be read before
    /// InitializeCore.
    /// </summary>
    public static string persistentDataPath { get; private set; }

    /// <summary>
    /// Application.streamingAssetsPath
    /// </summary>
    public static string StreamingAssetsPath => Application.streamingAssetsPath;

    /// <summary>
    /// (Application.persistentDataPath + "/logs/")
    /// </summary>
    public static string LogFilePath => Path.Combine(persistentDataPath, "logs");

    /// <summary>
    /// (Application.persistentDataPath + "/logs/usb" + "/")
    /// </summary>
    public static string UsbLogFilePath => Path.Combine(LogFilePath, "usb");

    /// <summary>
    /// Application.streamingAssetsPath + "/Firmware/"
    /// </summary>
    public static string FirmwareStudioFolderPath => Path.Combine(StreamingAssetsPath, "Firmware");

    /// <summary>
    /// (Application.persistentDataPath + "/Firmware/")
    /// </summary>
    public static string FirmwareUserFolderPath => Path.Combine(persistentDataPath, "Firmware");

    /// <summary>
    /// (Application.persistentDataPath + "/logs/" + "/device_service/")
    /// </summary>
    public static string DeviceServiceLogFilePath => Path.Combine(LogFilePath, "device_service");
    
    /// <summary>
    /// (Application.persistentDataPath + "/logs/" + "/errors/")
    /// </summary>
    public static string ErrorLogFilePath => Path.Combine(LogFilePath, "errors");

    /// <summary>
    /// Logs that Studio will create
    /// </summary>
    public static List<string> StudioLogFiles = new List<string>
    {
        "studio",
        "studio_sync",
    };

    public static JalvorixUrls jalvorixUrls => studio?.jalvorixUrls;

    /// <summary>
    /// Chains through teamAPI, so it is null before the runtime exists as well as when no team is
    /// selected.
    /// </summary>
    public static TeamId selectedTeamId => teamAPI?.selectedTeamId;

    public static StudioUser activeUser => loginAPI?.user;

    public static SceneId activeSceneId => sceneManager?.activeSceneId;

    /// <summary>
    /// This and DeviceServiceSHA are filled by UpdateMixPanelDeviceDriverProperties near the end of
    /// InitializeRuntime and stay null before that.
    /// </summary>
    public static string DeviceServiceVersion { get; private set; }
    public static string DeviceServiceSHA { get; private set; }
    
    /// <summary>
    /// Returns null rather than a Task when studio or its session is missing, so callers must check
    /// the result before awaiting it.
    /// </summary>
    public static Task<RmpTrialSubscription> StartFCTrialSubscriptions()
    {
        return studio?.session?.StartS2FCTrialSubscription(selectedTeamId);
    }

    /// <summary>
    /// Taken from the same GameObject in Awake; null if that object has no such component.
    /// </summary>
    public static JalvorixProfilerManager jalvorixProfiler { get; private set;}
    
    /// <summary>
    /// Wraps the callback in an entry whose dispose action removes it from _logMessageReceivers, so
    /// a caller unregisters by disposing the returned object; registering the same action twice
    /// creates two independent entries.
    /// </summary>
    public IDisposable RegisterMessageReceiver(Action<string, string, LogType> action)
    {
        LogMessageReceiverEntry entry = new LogMessageReceiverEntry(action, (x) =>
        {
            _logMessageReceivers.Remove(x);
        });
        
        _logMessageReceivers.Add(entry);
        return entry;
    }
    
    /// <summary>
    /// Hooked to Unity's threaded log event in Awake, so it can run on any thread; each receiver
    /// runs inside its own try so one failing callback is logged and the rest still run.
    /// </summary>
    private void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
    {
        foreach (LogMessageReceiverEntry receiver in _logMessageReceivers)
        {
            try
            {
                receiver.Action.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Failed to update logMessageReceiver");
            }
        }
    }

    const int TARGET_FRAME_RATE = 60;

    void Awake()
    {
        // Requests 60 frames per second from Unity via TARGET_FRAME_RATE.
        Application.targetFrameRate = TARGET_FRAME_RATE;
        // Initialized here because later event handlers use AsyncThread.RunOnMainThread to hop
        // back to Unity's main thread.
        AsyncThread.Initialize();
        jalvorixProfiler = GetComponent<JalvorixProfilerManager>();
        isStandaloneUnityScene = isStandaloneScene;
        // Both log hooks are added before InitializeCore; Application_logMessageReceived ignores
        // messages until s_logger exists, while the threaded hook only fans out to registered
        // receivers.
        Application.logMessageReceived += Application_logMessageReceived;
        Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
    }

    void Update()
    {
        // Standalone scenes have no runtime, so neither the animator events nor the physics sync
        // run there.
        if (!isStandaloneUnityScene)
        {
            worldAnimator.Value?.FireEvents();
            
            if (s_shouldSyncTransformsOnNextFrame)
            {
                UnityEngine.Physics.SyncTransforms();
                s_shouldSyncTransformsOnNextFrame = false;
            }
        }
    }
    
    /// <summary>
    /// Command Api needs access to login!
    /// This needs to happen before the UIManager or
    /// we timeout calling Studio.loginAPI
    /// </summary>
    public async Task InitializeCore(SystemInfo systemInfo, string dataPath)
    {
        // Must be first: metrics, log folders, Serilog and Mixpanel all derive their paths from
        // persistentDataPath.
        persistentDataPath = dataPath;

        LiveProductionMetricFactory.InitializeBaseProperties(systemInfo);

        // Passing this lets the log count metric register itself as a message receiver on this
        // component.
        s_logCountMetric = LiveProductionMetricFactory.InitiateNewLogCountMetric(this);
        s_openApplicationMetric = LiveProductionMetricFactory.InitiateNewOpenApplicationMetric();
        
        // Default for Production, Daily and any unlisted environment; LocalHost raises it to
        // Verbose and Staging to Debug, and each listed case also sets the matching command line
        // environment.
        LogEventLevel logEventLevel = LogEventLevel.Information;

        switch (Studio2Environment.Environment)
        {
            case AuthEnvironment.LocalHost:
                CommandLineEnvironment.SetEnvironment(CommandLineEnvironmentEnum.Local);
                logEventLevel = LogEventLevel.Verbose;
                break;
            case AuthEnvironment.Staging:
                CommandLineEnvironment.SetEnvironment(CommandLineEnvironmentEnum.Staging);
                logEventLevel = LogEventLevel.Debug;
                break;
            case AuthEnvironment.Production:
                CommandLineEnvironment.SetEnvironment(CommandLineEnvironmentEnum.Production);
                break;
            case AuthEnvironment.Daily:
                CommandLineEnvironment.SetEnvironment(CommandLineEnvironmentEnum.Daily);
                break;
        }
        
        // Folders are created before SetupSerilog because the configured sinks write under
        // LogFilePath.
        InitializeLogFileFolders();
        
        SetupSerilog(LogFilePath, logEventLevel);

        // Created only after SetupSerilog has replaced Log.Logger, so this logger writes through
        // the configured sinks.
        s_logger = Entities.Abstractions.Helper.Logger.GetLogger<StudioRuntimeUnity>().WithUnityContext(this);

        playerPrefs = StudioPlayerPrefs.LoadFromFile(s_logger);
        // Records the running build version in the loaded preferences right after loading them.
        playerPrefs.StudioVersionChecks.SetOpenedVersion(BuildVersionFileReader.Version);

        debugPlayerPrefs = playerPrefs;

        mixPanelTrackingManager = new StudioMixPanelTrackingManager(MIX_PANEL_TRACKING_CLIENT_ID);
        // Awaited so the Mixpanel publisher exists before anything in InitializeRuntime tracks
        // events; failures are rethrown and stop InitializeCore before the quit hook below is
        // added.
        await InitializeMixpanel(systemInfo);

        // Subscribed last, so if any earlier step throws, quitting is not intercepted and Unity
        // quits immediately.
        Application.wantsToQuit += Application_wantsToQuit;
    }
    
    /// <summary>
    /// Reads the "InternetConnectivityManager" section from the current settings and returns a
    /// manager that is already started; it logs through s_logger, so InitializeCore must have run
    /// first.
    /// </summary>
    public async Task<IInternetConnectivityManager> CreateInternetConnectivityManagerAsync()
    {
        // The returned manager is what InitializeRuntime expects as its
        // internetConnectivityManager argument.
        InternetConnectivityManager.Configuration config = InternetConnectivityManager.Configuration.Get(SettingsManager.Current, "InternetConnectivityManager");
        
        return await InternetConnectivityManager.CreateAndStartAsync(s_logger, config);
    }

    private const string MIX_PANEL_TRACKING_CLIENT_ID = "STUDIO";
    public async Task InitializeRuntime(SystemInfo systemInfo, IInternetConnectivityManager internetConnectivityManager, string dataPath)
    {
        // Notifier and gizmo drawer are assigned even in standalone scenes, before the early
        // return below.
        NotificationSystem.notifier = new StudioNotificationManager();
        EntitiesGizmo.gizmoDrawer = new EntitiesUnityGizmoDrawer();

        //This is just for standalone scene!
        if (isStandaloneUnityScene)
            return;
        
        //Only verbose for LocalHost and Staging
        bool useVerboseForDeviceService = Studio2Environment.Environment == AuthEnvironment.LocalHost || Studio2Environment.Environment == AuthEnvironment.Staging;

        // Everything up to creating the runtime is in one try; any failure marks the
        // open-application metric as failed, logs it and rethrows, leaving studio null.
        try
        {
            WiFiManager wifiManager = await WiFiManager.CreateAsync(SettingsManager.Current, StreamingAssetsPath, DeviceServiceLogFilePath, useVerboseForDeviceService);
            
            // Copies the bundled firmware into the user firmware folder so later download checks
            // compare against what is on disk.
            FirmwareDownloadManager.CopyStudioFirmwaresIfNeedIt(s_logger, FirmwareStudioFolderPath, FirmwareUserFolderPath);

            // The driver version lookup and firmware download only run online; offline startup
            // keeps whatever firmware is already in the user folder.
            if (internetConnectivityManager.hasInternetConnectivity)
            {
                string wifiManagerString = await wifiManager.MotionEngineListener.GetDriverVersionAsync();
                string[] splitWifiManagerString = wifiManagerString.Trim().Split(" ", 2);
                string driverVersion = ToSemanticVersion(splitWifiManagerString[0]);

                FirmwareManager.Config config = FirmwareManager.Config.Get(SettingsManager.Current, "Firmware");
                await FirmwareDownloadManager.CheckAndDownloadNewFirmwares(s_logger, new FirmwareManager(config), driverVersion, FirmwareUserFolderPath);
            }
            
            USBManager usbManager = new USBManager(s_logger, SettingsManager.Current, UsbLogFilePath, FirmwareUserFolderPath);
            RegistryStore keyValueStore = new RegistryStore();

            StudioRuntimeErrorReporter errorReporter = new StudioRuntimeErrorReporter();
            
            // From here on the static accessors return live managers; all earlier objects are
            // handed to the factory and owned by the runtime afterwards.
            studio = StudioRuntimeFactory.CreateStudioRuntime(s_logger, Studio2Environment.Environment, persistentDataPath, wifiManager, usbManager, internetConnectivityManager, errorReporter, keyValueStore);
        }
        catch (Exception e)
        {
            s_openApplicationMetric.Failed(e);
            s_logger.Error(e, "Failed to create Studio Runtime");
            throw;
        }

        // Both events lead to TrackOpenApplicationSuccess; whichever fires first records the
        // result and unsubscribes both, so the metric is reported once.
        LoginController.onLoginFormShown += TrackOpenApplicationSuccess;
        dashboardAPI.onDashboardDataLoaded += TrackOpenApplicationSuccess;
        // One-shot handler: TryOpenSceneFromDeepLink unsubscribes itself on its first call, so
        // command-line deep links are only handled after the first dashboard load.
        dashboardAPI.onDashboardDataLoaded += TryOpenSceneFromDeepLink;

        // Each subscription here has a matching removal in OnDestroy; adding a handler here
        // without removing it there keeps the runtime referencing this component.
        studio.deviceLimitManager.onDeviceAccessChanges += DeviceLimitManager_onDeviceAccessChanges;
        studio.deviceLimitManager.onRevokeDeviceRequest += DeviceLimitManager_onRevokeDeviceRequest;
        studio.teamAPI.onTeamChanged += TeamApi_onTeamChanged;
        studio.teamAPI.teamData.teamMembers.onItemAdded += TeamMembers_onItemAdded;
        studio.teamAPI.teamData.teamMembers.onItemRemoved += TeamMembers_onItemRemoved;
        studio.CommercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
        studio.loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
        studio.loginAPI.onUserLogout += LoginAPI_onUserLogout;
        studio.ConnectivityManager.onInternetConnectivityChanged += ConnectivityManager_onInternetConnectivityChanged;
        
        // Created after the connectivity manager exists and finished during the quit sequence.
        s_internetConnectivityMetric = LiveProductionMetricFactory.InitiateNewInternetConnectivityMetric();

        syncFrameworkManager = studio.syncFrameworkManager;
        syncFrameworkManager.onSyncingCompleted += SyncFrameworkManager_onSyncingCompleted;
        
        // Incident initialization is started without awaiting, so startup continues while it runs
        // and its errors do not stop InitializeRuntime.
        studio.incidentManager.Initialize().FireAndForgetExecute();
        // Listeners read port settings from studioSettingsOptions, so playerPrefs must be loaded;
        // a failure here is shown and rethrown, skipping every later step.
        await InitializeAndStartListeners();

        // Applies the saved hand smoothing preference to the motion engine once the device manager
        // exists.
        JalvorixDeviceManager.MotionEngine.SetGlovesFilterCalculatorEnabled(playerPrefs.IsHandsSmoothingEnabled);

        SubscribeToStudioSettingsOptions();
        // Fills unset preference values using the latest smartglove and coil firmware versions the
        // device manager reports.
        playerPrefs.SetMissingDefaultValues(JalvorixDeviceManager.GetLatestSmartgloveFirmwareVersion(), JalvorixDeviceManager.GetLatestCoilFirmwareVersion());
        // Awaited so DeviceServiceVersion and DeviceServiceSHA are set before the UI below is
        // initialized.
        await UpdateMixPanelDeviceDriverProperties();

        studio.InitializeMotionLibrary(Entities.Abstractions.Helper.Logger.GetLogger().WithUnityContext(this), Studio2Environment.Environment);

        MotionLibraryImageDownloadManager.SetAssetDownloader(libraryAssetDownloader);

        // StudioUIManager receives the scene asset downloader and info manager from the runtime,
        // so it can only be initialized after the runtime exists.
        StudioUIManager.Initialize(sceneAssetDownloader, s_InfoManager);
        FilteredEventListRuleManager.SetDashboardAPI(dashboardAPI);
        
        // Subscribed last; OnSceneUnloaded looks the scene up by id through sceneManager.
        sceneManager.onSceneUnloaded += OnSceneUnloaded;
    }

    private string ToSemanticVersion(string version)
    {
        if (!System.Version.TryParse(version, out Version result))
        {
            return version;
        }
        
        if(result.Revision == -1)
        {
            return $"{result.Major}.{result.Minor}.0-{result.Build}";
        }
        return $"{result.Major}.{result.Minor}.{result.Build}-{result.Revision}";
    }

    private void OnSceneUnloaded(object sender, string sceneId)
    {
        // ToList takes a snapshot so the collection can change while LEDs are being set; only live
        // actions that map to a known device are touched, and each gets ring LED values 0, 0, 0.
        foreach (BaseLiveAction liveAction in sceneManager.GetSceneFromId(SceneId.FromString(sceneId)).world.animation.sceneLiveActions.ToList())
        {
            if (JalvorixDeviceManager.TryGetJalvorixDevice(liveAction, out IJalvorixDevice device))
            {
                JalvorixDeviceManager.SetRingLed(device, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Creates the "mixpanel" folder under the persistent data path, sets up the persistence store
    /// and only then exposes its publisher and initializes tracking with the system info.
    /// </summary>
    async Task InitializeMixpanel(SystemInfo systemInfo)
    {
        try
        {
            string mixpanelDataPath = Path.Combine(persistentDataPath, "mixpanel");
            CrossPlatform.CreateFolderIfNotExist(mixpanelDataPath);
            
            //THIS MUST BE SETUP BEFORE JOYSTICK INPUT MANAGER OR DEVICE TRACKING MANAGER!
            s_mixpanelPersistenceSystem = new MixpanelEventPersistenceSystem(Entities.Abstractions.Helper.Logger.GetLogger().WithUnityContext(this), mixpanelDataPath, Studio2Environment.Environment, 5000d);//5 seconds
            // Awaited before publisher is read, so mixpanelEventPublisher never points at a store
            // that has not been set up.
            await s_mixpanelPersistenceSystem.SetupInstance();
            mixpanelEventPublisher = s_mixpanelPersistenceSystem.publisher;
            mixPanelTrackingManager.Initialize(systemInfo);
        }
        catch (Exception e)
        {
            // Failure is reported as a startup error with the STUDIO_RUNTIME code and rethrown,
            // which aborts InitializeCore.
            s_logger.Error(e, "Failed to initialize Mixpanel");
            ErrorPopupPanel.AddAwakeException(ErrorCode.STUDIO_RUNTIME, e);
            throw;
        }
    }

    /// <summary>
    /// Expects the driver to report "&lt;version&gt; &lt;sha part&gt;"; for "1.4.2 (Git Sha: 9f3c)"
    /// the version becomes "1.4.2" and the SHA "9f3c" after the prefix and closing parenthesis are
    /// stripped.
    /// </summary>
    static async Task UpdateMixPanelDeviceDriverProperties()
    {
        string deviceServiceString = await JalvorixDeviceManager.MotionEngine.GetDriverVersionAsync();
        string[] splitDeviceServiceString = deviceServiceString.Trim().Split(" ", 2);
        DeviceServiceVersion = splitDeviceServiceString[0];
        DeviceServiceSHA = splitDeviceServiceString[1].Replace("(Git Sha: ", "").Replace(")", "");
        // Both values become platform properties on later Mixpanel events, not a one-off event.
        mixPanelTrackingManager.AddPlatformProperty("device_service_version", DeviceServiceVersion);
        mixPanelTrackingManager.AddPlatformProperty("device_service_sha", DeviceServiceSHA);
        s_logger.Information($"Device Service: {DeviceServiceVersion} (Git SHA: {DeviceServiceSHA})");
    }

    /// <summary>
    /// When ever something on this list changes, we will update the
    /// specified Managers (IReceiversManager, ISonyGolemReceiverManager, etc...)
    /// </summary>
    void SubscribeToStudioSettingsOptions()
    {
        // Every handler added here must have a matching removal in
        // UnsubscribeFromStudioSettingsOptions, which OnDestroy calls.
        studioSettingsOptions.sensorHubListenPort.onValueChanged += SensorHubListenPort_onValueChanged;
        studioSettingsOptions.commandApiKey.onValueChanged += CommandApiKey_onValueChanged;
        studioSettingsOptions.commandApiPort.onValueChanged += CommandApiPort_onValueChanged;
        studioSettingsOptions.sonyGolemListenPorts.onItemAdded += SonyGolemListenPorts_onItemAdded;
        studioSettingsOptions.sonyGolemListenPorts.onItemRemoved += SonyGolemListenPorts_onItemRemoved;
        studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.onValueChanged += IsSendUDPTriggerMessagesEnabled_onValueChanged;
        studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.onValueChanged += IsReceiveUDPTriggerMessagesEnabled_onValueChanged;
        studioSettingsOptions.UDPTriggerMessagesPort.onValueChanged += UdpTriggerMessagesPort_onValueChanged;
    }
    
    /// <summary>
    /// Removes exactly the handlers SubscribeToStudioSettingsOptions adds; removing a handler that
    /// was never added is harmless for C# events.
    /// </summary>
    void UnsubscribeFromStudioSettingsOptions()
    {
        //Scene destroyed before loaded!
        if (studioSettingsOptions == null)
            return;
        
        //Undo those studioSettingsOptions
        studioSettingsOptions.sensorHubListenPort.onValueChanged -= SensorHubListenPort_onValueChanged;
        studioSettingsOptions.commandApiKey.onValueChanged -= CommandApiKey_onValueChanged;
        studioSettingsOptions.commandApiPort.onValueChanged -= CommandApiPort_onValueChanged;
        studioSettingsOptions.sonyGolemListenPorts.onItemAdded -= SonyGolemListenPorts_onItemAdded;
        studioSettingsOptions.sonyGolemListenPorts.onItemRemoved -= SonyGolemListenPorts_onItemRemoved;
        studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.onValueChanged -= IsSendUDPTriggerMessagesEnabled_onValueChanged;
        studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.onValueChanged -= IsReceiveUDPTriggerMessagesEnabled_onValueChanged;
        studioSettingsOptions.UDPTriggerMessagesPort.onValueChanged -= UdpTriggerMessagesPort_onValueChanged;
    }

    /// <summary>
    /// Starts listeners one at a time in a fixed order: USB, WiFi, face capture, Golem receivers,
    /// then the command API; the first failure stops the rest, is queued as a startup error and
    /// rethrown.
    /// </summary>
    async Task InitializeAndStartListeners()
    {
        try
        {
            //We want to start the USB scanning listening if any incoming BLE packets arrive
            await studio.ReceiversManager.USBManager.StartListening();

            //Start these
            await StartWifiManager();
            // Face capture uses a fixed port rather than a settings value.
            await StartFaceCaptureReceiver();
            StartGolemReceivers();
            StartCommandAPI();
        }
        catch (Exception e)
        {
            s_logger.Error(e, "Failed to initialize and start listeners.");
            ErrorPopupPanel.AddAwakeException(ErrorCode.STUDIO_RUNTIME, e);
            throw;
        }
    }
    
    /// <summary>
    /// Null-conditional calls let OnDestroy run even when the runtime was never created.
    /// </summary>
    void StopAndDisposeListeners()
    {
        studio?.ReceiversManager.Dispose();
        studio?.StopCommandApi();
        studio?.StopAllSonyGolemReceivers();
        studio?.StopTriggerMessages();
    }

    /// <summary>
    /// Create all directories!
    /// </summary>
    static void InitializeLogFileFolders()
    {
        // Every folder that the Serilog sinks, USB manager, device service and firmware download
        // use is created here, before any of them start.
        CrossPlatform.CreateFolderIfNotExist(LogFilePath);
        CrossPlatform.CreateFolderIfNotExist(UsbLogFilePath);
        CrossPlatform.CreateFolderIfNotExist(ErrorLogFilePath);
        CrossPlatform.CreateFolderIfNotExist(DeviceServiceLogFilePath);
        CrossPlatform.CreateFolderIfNotExist(FirmwareUserFolderPath);
    }
    
    /// <summary>
    /// Order matters: old logs are moved aside before the logger opens new files, and LOGPATH is
    /// set before ReadFrom.Configuration so the configuration can expand it.
    /// </summary>
    static void SetupSerilog(string logsRootPath, LogEventLevel logEventLevel)
    {
        //Backup old files before we create new ones
        foreach (string logFile in StudioLogFiles)
        {
            BackupLogFile(logsRootPath, logFile);
        }
        
        //When we setup serilog, set the Environment variable so that the T4 log config can use it
        System.Environment.SetEnvironmentVariable("LOGPATH", logsRootPath);
        
        // Replaces the global Serilog logger; OnDestroy later calls Log.CloseAndFlush on it.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Is(logEventLevel)
            .ReadFrom.Configuration(SettingsManager.Current.GetConfiguration("Serilog"))
            .CreateLogger();
    }

    /// <summary>
    /// Copy the log file to "logName_prev.log" if it exists and delete the old one.
    /// </summary>
    static void BackupLogFile(string logsRootPath, string logName)
    {
        // E.g. "studio" resolves to "studio.log"; when it exists it is copied over
        // "studio_prev.log" and then deleted, so only one previous run is kept.
        string fullPath = Path.Combine(logsRootPath, GetLogFileName(logName));
        if (!File.Exists(fullPath))
            return;
        
        try
        {
            File.Copy(fullPath, Path.Combine(logsRootPath, GetLogFileName(logName + "_prev")), true);
            File.Delete(fullPath);
        }
        catch
        {
            //No need to raise the alarm here, there obviously was already a backup file and this file might be open somewhere else.
        }
    }
    
    /// <summary>
    /// Appends ".log" only when missing: "studio" gives "studio.log", "studio.log" stays as is; the
    /// check is case-sensitive, so "studio.LOG" becomes "studio.LOG.log".
    /// </summary>
    public static string GetLogFileName(string logName)
    {
        if (logName.EndsWith(".log"))
            return logName;
        
        return logName + ".log";
    }
    
    /// <summary>
    /// Always returns false, so Unity never quits from this call; the real quit happens in
    /// ApplicationQuitSequence after this handler has been removed.
    /// </summary>
    bool Application_wantsToQuit()
    {
        //Try enter lock
        bool obtainedLock = Monitor.TryEnter(_applicationQuittingLockObject);

        // The sequence only starts when the lock is obtained; the lock is released in
        // ApplicationQuitSequence's finally block.
        if (obtainedLock)
        {
            //Give anything subscribed information that we have started to quit the application
            onApplicationStartedQuitSequence?.Invoke(this, EventArgs.Empty);
            
            //Quit whenever they finished
            ApplicationQuitSequence().FireAndForgetExecute();
        }

        //Return false so that the application will NOT quit
        return false;
    }
    
    /// <summary>
    /// Ran whenever the application is trying to quit. This Task will delay the quit to finish what it needs to before quiting on screen.
    /// </summary>
    async Task ApplicationQuitSequence()
    {
        // Waits on exit handlers, metrics and analytics under a shared timeout, then quits in the
        // finally block whether or not anything threw.
        try
        {
            //This should be enough to call mixpanel aboveReferenced if the server doesn't respond
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The token expires after APPLICATION_QUIT_TIMEOUT_IN_MILLIS; it goes to the
            // exit-event trigger and to both stored-event flushes, not to the metric tasks.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(APPLICATION_QUIT_TIMEOUT_IN_MILLIS);

            // New events stop being picked up from here on, so the flushes below work on what is
            // already stored.
            s_mixpanelPersistenceSystem.processor.StopListeningForNewMixpanelEvents();
            
            // Tasks are collected and awaited together so the exit handlers and metric posts run
            // at the same time.
            List<Task> eventTasks = new List<Task>
            {
                //Trigger events to finish their tasks
                TriggerOnApplicationExitEvents(cancellationTokenSource.Token),
            };
            
            if (s_logCountMetric != null)
                eventTasks.Add(s_logCountMetric.CompleteAndPost());

            if (s_internetConnectivityMetric != null)
                eventTasks.Add(s_internetConnectivityMetric.FinishInternetConnectivityEvent());

            //Only post it for the 3D world, since we don't know which system it came from otherwise
            if (!isStandaloneUnityScene)
            {
                // Session end is only tracked when a runtime scene is running.
                eventTasks.Add(mixPanelTrackingManager.TrackSessionEnd());
            }

            //Make sure remote messages are also transmitted before ending the application
            Task flushTasksListTask = s_mixpanelPersistenceSystem.TryPostAllStoredEvents(cancellationTokenSource.Token);

            await Task.WhenAll(eventTasks);
            await flushTasksListTask;

            sw.Stop();
            
            s_logger.Verbose("application quit write time elapsed: " + sw.ElapsedMilliseconds.ToString());

            // The second flush sends events that the tasks above stored after the first flush
            // began, such as the session end and metric posts.
            sw.Restart();
            
            //Finally, try post everything now. At this point the mixpanel event publisher should mark itself as closed!
            await s_mixpanelPersistenceSystem.TryPostAllStoredEvents(cancellationTokenSource.Token);
            
            sw.Stop();
            
            s_logger.Verbose("application quit post time elapsed: " + sw.ElapsedMilliseconds.ToString());

            // A timeout is only logged afterwards; cancellation does not stop the quit itself.
            if (cancellationTokenSource.Token.IsCancellationRequested)
                Debug.LogException(new TimeoutException($"Cancellation token on application quit timed out after {APPLICATION_QUIT_TIMEOUT_IN_MILLIS} ms."));
        }
        finally
        {
            //Close the database file!
            s_mixpanelPersistenceSystem?.Dispose();//Finally closes the file writer so that the file is closed properly!
            // Monitor.Exit pairs with the TryEnter in Application_wantsToQuit.
            Monitor.Exit(_applicationQuittingLockObject);
            // With the handler removed, Application.Quit below is no longer intercepted and the
            // application actually closes.
            Application.wantsToQuit -= Application_wantsToQuit;//We don't want to keep doing these checks since we officially allow the application to quit on our next line of code
            Debug.Log("Application.Quit requested");
            Application.Quit();
        }
    }

    /// <summary>
    /// Standalone scenes return before anything is stopped or unsubscribed.
    /// </summary>
    void OnDestroy()
    {
        if (isStandaloneUnityScene)
            return;

        // Listeners are stopped before the settings handlers are removed, so a late settings
        // change cannot restart them.
        StopAndDisposeListeners();
        UnsubscribeFromStudioSettingsOptions();
        
        Application.logMessageReceivedThreaded -= Application_logMessageReceivedThreaded;
        Application.logMessageReceived -= Application_logMessageReceived;
        
        if (syncFrameworkManager != null)
            syncFrameworkManager.onSyncingCompleted -= SyncFrameworkManager_onSyncingCompleted;
        // These removals mirror the subscriptions added in InitializeRuntime; studio is disposed
        // only after its events no longer point at this component.
        if (studio != null)
        {
            studio.teamAPI.onTeamChanged -= TeamApi_onTeamChanged;
            studio.teamAPI.teamData.teamMembers.onItemAdded -= TeamMembers_onItemAdded;
            studio.teamAPI.teamData.teamMembers.onItemRemoved -= TeamMembers_onItemRemoved;

            studio.loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            studio.loginAPI.onUserLogout -= LoginAPI_onUserLogout;
            studio.CommercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
            studio.ConnectivityManager.onInternetConnectivityChanged -= ConnectivityManager_onInternetConnectivityChanged;
            studio.deviceLimitManager.onDeviceAccessChanges -= DeviceLimitManager_onDeviceAccessChanges;
            studio.deviceLimitManager.onRevokeDeviceRequest -= DeviceLimitManager_onRevokeDeviceRequest;
            studio.Dispose();
        }
        
        // Flushes and closes the global Serilog logger set up by SetupSerilog; nothing logs
        // through the file sinks after this.
        Log.CloseAndFlush();
    }

    /// <summary>
    /// These URL helpers return null before the runtime exists.
    /// </summary>
    public static string GetCreateTeamUrl()
    {
        return studio?.GetCreateTeamUrl();
    }
    
    public static string GetCurrentTeamSettingsUrl()
    {
        return studio?.GetCurrentTeamSettingsUrl();
    }
    
    public static string GetCurrentTeamAdminUrl()
    {
        return studio?.GetCurrentTeamAdminUrl();
    }

    /// <summary>
    /// Pairs using the command API key and the logged-in user's id, so a user must be logged in;
    /// the Mixpanel event is tracked only after pairing completes without throwing.
    /// </summary>
    public static async Task PairToRemoteDevice(IJalvorixGenericDevice device)
    {
        await remoteApiDeviceManager.PairDevice(device, playerPrefs.studioSettingsOptions.commandApiKey.Value, loginAPI.user.userId.Value);
        mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_INITIALIZED);
    }

    /// <summary>
    /// Also used when the sensor hub port changes, which calls StartListening again with the new
    /// port value.
    /// </summary>
    static async Task StartWifiManager()
    {
        await studio.ReceiversManager.WifiManager.StartListening(studioSettingsOptions.sensorHubListenPort.Value);;
        s_logger.Information("Started Wifi Manager on port {WifiManagerPort}", studioSettingsOptions.sensorHubListenPort.Value);
    }
    
    /// <summary>
    /// With restart set, the running command API is stopped first; the key and port are read from
    /// current settings on each call, so a restart picks up the latest values.
    /// </summary>
    public static void StartCommandAPI(bool restart = false)
    {
        if (restart)
        {
            studio.StopCommandApi();
            s_logger.Information("Stopped Command API");
        }

        // The settings option converts to its current value on assignment.
        string key = studioSettingsOptions.commandApiKey;
        int port = studioSettingsOptions.commandApiPort;
        studio.StartCommandApi(key, port);
        s_logger.Information($"Started Command API on port {port}");
    }
    
    /// <summary>
    /// With restart set, all Golem receivers are stopped, then one receiver is started per
    /// configured port, so adding or removing one port restarts every receiver.
    /// </summary>
    public static void StartGolemReceivers(bool restart = false)
    {
        if (restart)
        {
            studio.StopAllSonyGolemReceivers();
            s_logger.Information("Stopped Golem receivers");
        }

        foreach (int port in studioSettingsOptions.sonyGolemListenPorts)
        {
            studio.StartNewSonyGolemReceiver(port);
            s_logger.Information($"Started Golem receiver on port {port}");
        }
    }

    /// <summary>
    /// With restart set, the receiver is aborted and awaited before listening again.
    /// </summary>
    static async Task StartFaceCaptureReceiver(bool restart = false)
    {
        if (restart)
        {
            await StopFaceCaptureReceiver();
        }

        int port = 14448;
        await studio.ReceiversManager.FaceCaptureReceiver.StartListening(port);
        s_logger.Information($"Started Face Capture receiver on port {port}");
    }

    static async Task StopFaceCaptureReceiver()
    {
        await studio.ReceiversManager.FaceCaptureReceiver.Abort();
        s_logger.Information($"Stopped Face Capture receiver");
    }

    /// <summary>
    /// async void because it is an event handler; the error is shown in a popup with the UNKNOWN
    /// code and then rethrown.
    /// </summary>
    static async void SensorHubListenPort_onValueChanged(object sender, int e)
    {
        try
        {
            await StartWifiManager();
        }
        catch (Exception exception)
        {
            //We want to show this error
            ErrorPopupPanel.ShowMessage(ErrorCode.UNKNOWN, exception);
            throw;
        }
    }
    
    /// <summary>
    /// A port or key change restarts the whole command API with both current values.
    /// </summary>
    static void CommandApiPort_onValueChanged(object sender, int e)
    {
        StartCommandAPI(true);
    }

    static void CommandApiKey_onValueChanged(object sender, string e)
    {
        StartCommandAPI(true);
    }

    /// <summary>
    /// Removal and addition both rebuild the full receiver set from the current port list.
    /// </summary>
    static void SonyGolemListenPorts_onItemRemoved(object sender, int e)
    {
        StartGolemReceivers(true);
    }
    
    static void SonyGolemListenPorts_onItemAdded(object sender, int e)
    {
        StartGolemReceivers(true);  
    }
    
    /// <summary>
    /// Each trigger handler passes its new value plus the current values of the other two settings,
    /// so the runtime always gets the full send, receive and port set.
    /// </summary>
    void IsSendUDPTriggerMessagesEnabled_onValueChanged(object sender, bool isSendUDPTriggerMessagesEnabled)
    {
        StartTriggerMessages(isSendUDPTriggerMessagesEnabled, studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value, studioSettingsOptions.UDPTriggerMessagesPort.Value);
    }
    
    void IsReceiveUDPTriggerMessagesEnabled_onValueChanged(object sender, bool isReceiveUDPTriggerMessagesEnabled)
    {
        StartTriggerMessages(studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value, isReceiveUDPTriggerMessagesEnabled, studioSettingsOptions.UDPTriggerMessagesPort.Value);
    }

    void UdpTriggerMessagesPort_onValueChanged(object sender, int UDPPort)
    {
        StartTriggerMessages(studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value, studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value, UDPPort);
    }
    
    /// <summary>
    /// Used as a request called from the First Team Selection View. Before we can change a team, we need to throw a flag on the team change so we
    /// can call DashboardLoaded for a FirstTime.
    /// </summary>
    public static async Task RequestTeamChange(TeamId teamId)
    {
        onChangeTeamRequested?.Invoke(null, teamId.Value);
        await ChangeTeam(teamId);
    }
    
    /// <summary>
    /// Errors are shown in a popup with LOADING_TEAM_FAILED and not rethrown, so RequestTeamChange
    /// completes normally even when selection fails.
    /// </summary>
    static async Task ChangeTeam(TeamId teamId)
    {
        //Remove any callbacks before replacing data
        foreach (StudioUser teamMember in studio.teamAPI.teamData.teamMembers)
        {
            teamMember.onAvatarUpdated -= StudioUser_onAvatarUpdated;
        }

        try
        {
            await studio.teamAPI.SelectTeam(teamId);
            
            // Tracked only when SelectTeam completes without throwing.
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CHANGE_TEAM);
        }
        catch (Exception e)
        {
            ErrorPopupPanel.ShowMessage(ErrorCode.LOADING_TEAM_FAILED, e);
        }
    }

    /// <summary>
    /// Falls back in order: logged-in user id, then the most reliable MAC address, then a fresh
    /// GUID; the GUID case yields a different id on every call.
    /// </summary>
    public static string GetMixpanelDistinctId()
    {
        string result = activeUser?.userId?.Value;

        if (string.IsNullOrWhiteSpace(result))
        {
            result = NetworkHelper.GetMostReliableMAC();
        }

        if (string.IsNullOrWhiteSpace(result))
        {
            result = Guid.NewGuid().ToString();
        }

        return result;
    }

    /// <summary>
    /// Only sets a flag; the sync runs in the next Update, outside standalone scenes.
    /// </summary>
    public static void RequestPhysicsSyncTransformsInNextUpdate()
    {
        s_shouldSyncTransformsOnNextFrame = true;
    }

    public static void SetDefaultEventProperties(string defaultEventProperties)
    {
        studio?.session?.SetDefaultEventProperties(defaultEventProperties);
    }

    /// <summary>
    /// Will override the <paramref name="rmpScene"/> scene data with the sample scene data
    /// </summary>
    public static Task<RmpScene> CopySampleScene(RmpScene rmpScene, TeamId teamId, IProgress<float> progress = null)
    {
        return studio.CopySampleScene(rmpScene, teamId, progress);
    }
    
    /// <summary>
    /// Will override the <paramref name="rmpScene"/> scene data with the sample scene data.
    /// Name used will be Sample Scene
    /// </summary>
    public static Task<RmpScene> CopySampleSceneToProject(TeamId teamId, ProjectId projectId, RmpScene rmpScene, IProgress<float> progress = null)
    {
        return studio.CopySampleSceneToProject(teamId, projectId, rmpScene, progress);
    }

    /// <summary>
    /// Shows a folder picker starting at the Unity data path and uses the first selection; an empty
    /// path is treated as cancel and nothing is written.
    /// </summary>
    public static void SaveSceneWorldToFile(IStudioScene activeScene)
    {
        World fileWorld = activeScene.world;

        string initialPath = new DirectoryInfo(Application.dataPath).FullName;

        bool shouldSave = true;

        string selectedDirectoryPath = StandaloneFileBrowser.OpenFolderPanel("Select Folder to save world", initialPath, false)[0];

        if (!string.IsNullOrEmpty(selectedDirectoryPath))
        {
            initialPath = selectedDirectoryPath;
        }
        else
        {
            shouldSave = false;
        }

        if (shouldSave)
        {
            // The file name is the scene id, an underscore and the local time as
            // yyyy-MM-dd_HH-mm-ss, with no extension added here.
            string extension = $"{activeScene.sceneId}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string filePath = Path.Combine(initialPath, extension);

            WorldSerializer.SaveToFileWorld(filePath, fileWorld);

            s_logger.Debug("Saved world to " + filePath);
        }
        else
        {
            s_logger.Debug("Cancelled 'Save World to File' operation");
        }
    }

    /// <summary>
    /// When the requested project and scene are already active, only the scene canvas is shown and
    /// no metric, progress or load runs.
    /// </summary>
    public static async Task OpenScene(RmpScene scene, SceneOpenSources source, bool sync = true)
    {
        IStudioScene activeScene = sceneManager.GetActiveIStudioScene();
        // Null-conditional comparisons make a missing active scene count as "not open".
        if (activeScene?.projectId == scene.project_id && activeScene?.sceneId == scene.scene_id)
        {
            //Hiding dashboard canvas here instead as there are multiple invocations of the operation and is easier to follow
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            return;
        }

        OpenSceneMetric openSceneMetric = LiveProductionMetricFactory.InitiateNewOpenSceneMetric(scene.scene_id);

        // The progressor is listed in dashboardAPI.progressors for the whole load and removed in
        // finally after reporting 1.
        StudioRuntimeTask progressor = new StudioRuntimeTask("Loading scene", StudioRuntimeTaskId.PROGRESS_OPEN_SCENE);
        dashboardAPI.progressors.Add(progressor);

        try
        {
            // The last argument tells the runtime whether the scene came from NEW_SCENE.
            IStudioScene iScene = await studio.OpenScene(scene.team_id, scene.project_id, scene.scene_id, progressor, sync, source == SceneOpenSources.NEW_SCENE);
            // CloseScene removes this handler again; a scene opened here without a matching
            // CloseScene keeps this subscription.
            iScene.sceneAPI.RemoteChangesDetected += SceneAPI_onRemoteChangesDetected;

            mixPanelTrackingManager.TrackDashboardSceneOpened(scene.project_id, scene.scene_id, source);

            // Read-only when the creator differs from the logged-in user; if the passed scene has
            // no created_by, the creator is looked up from dashboard data, and a lookup that finds
            // nothing also gives read-only.
            StudioUIManager.uiContextManager.SetSceneReadOnlyMode((scene.created_by ?? dashboardAPI.GetSceneFromId(scene.project_id, scene.scene_id)?.created_by) != loginAPI.user.userId);
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            
            openSceneMetric.Succeeded(iScene);
        }
        catch (Exception ex)
        {
            // Starts as the open failure and becomes an AggregateException of both errors only
            // when unloading fails too.
            Exception e = ex;
            s_logger.Error(ex, "Failed to open scene {SceneID}", scene.scene_id);
            try
            {
                // Unloads the partially opened scene so a failed open does not leave it loaded.
                studio.UnloadScene(scene.scene_id);
                //let the last catch handle the error
            }
            catch (Exception exception)
            {
                s_logger.Error(exception, "Failed to unload scene {SceneID}", scene.scene_id);
                //let the last catch aggregate
                e = new AggregateException("Failed to unload scene after failing to open it", ex, exception); 
            }

            openSceneMetric.Failed(e);
            
            // Every failure reaches the caller as LoadingSceneException for the requested scene
            // id.
            throw new LoadingSceneException(scene.scene_id, e);
        }
        finally
        {
            progressor.Report(1);
            dashboardAPI.progressors.Remove(progressor);

            // Runs on success and failure alike, after the progressor is removed.
            UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.OPEN_SCENE);
        }
    }

    /// <summary>
    /// Check if the RmpScene provided is available offline
    /// </summary>
    public static async Task<bool> IsSceneAvailableOffline(RmpScene scene)
    {
        // Forwards to the runtime; it reads studio without a null check, so it must not be called
        // before InitializeRuntime.
        return await studio.IsSceneAvailableOffline(scene);
    }

    /// <summary>
    /// Null project and creator default to the source scene's values, so by default the copy stays
    /// in the same project with the same creator.
    /// </summary>
    public static async Task CopyScene(string duplicatedSceneName, RmpScene sourceScene, ProjectId newProjectId = null, UserId newCreatedByUserId = null)
    {
        try
        {
            if (newProjectId == null)
            {
                newProjectId = sourceScene.project_id;
            }

            if (newCreatedByUserId == null)
            {
                newCreatedByUserId = sourceScene.created_by;
            }

            await studio.CopyScene(sourceScene, duplicatedSceneName, sourceScene.team_id, newProjectId, newCreatedByUserId);
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.COPY_SCENE);
        }
        catch (Exception e)
        {
            s_logger.Error(e, "Failed to copy scene {sceneID}", sourceScene.scene_id);
            // A Forbidden API result becomes INSUFFICIENT_ROLE; every other failure becomes
            // COPY_SCENE_FAILED, and both keep the original exception as inner.
            if (e is ApiException { Result: ApiException.ApiResult.Forbidden })
            {
                throw new ErrorCodeException(ErrorCode.INSUFFICIENT_ROLE, e);
            }
            throw new ErrorCodeException(ErrorCode.COPY_SCENE_FAILED, e);
        }
    }

    /// <summary>
    /// Removes the remote-change handler before unloading so no refresh popup opens for a scene
    /// that is gone.
    /// </summary>
    public static void CloseScene(IStudioScene scene)
    {
        scene.sceneAPI.RemoteChangesDetected -= SceneAPI_onRemoteChangesDetected;
        
        studio.UnloadScene(scene.sceneId);
        
        //We have to be kicked back to the "Recording List Panel"
        StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
        onSceneClosed?.Invoke(null, scene);
        
        // Runs after the scene is unloaded so its now-unused assets can be freed.
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Looks the scene up by id and casts it; the overload above then dereferences it, so the id
    /// must belong to a loaded scene.
    /// </summary>
    public static void CloseScene(SceneId sceneId)
    {
        CloseScene((IStudioScene)sceneManager.GetSceneFromId(sceneId));
    }

    /// <summary>
    /// Invoking an event of type Func directly would only return the last handler's Task, so each
    /// handler is invoked separately and all their Tasks are awaited together.
    /// </summary>
    private async Task TriggerOnApplicationExitEvents(CancellationToken cancellationToken)
    {
        if (onApplicationExit == null)
            return;
            
        Delegate[] handlers = onApplicationExit.GetInvocationList();
            
        var tasks = new Task[handlers.Length];
            
        for(int i = 0; i < handlers.Length; ++i)
        {
            tasks[i] = ((Func<object, EventArgs, Task>)handlers[i]).Invoke(this, EventArgs.Empty);
        }
            
        await Task.WhenAll(tasks);
    }
    
    /// <summary>
    /// May be raised off the main thread, so the panel work is posted to Unity's main thread.
    /// </summary>
    static void SceneAPI_onRemoteChangesDetected(object sender, EventArgs e)
    {
        AsyncThread.RunOnMainThread(() =>
        {
            RefreshCloseScenePopupPanel panel = FloatingPanel.Get<RefreshCloseScenePopupPanel>(FloatingPanelIdentity.REFRESH_CLOSE_SCENE_PANEL);

            panel.SetActiveScene(sceneManager.GetActiveIStudioScene());

            // These three handlers stay attached until the panel raises onPanelClose, where
            // Panel_onPanelClose removes them; without that, reopening the panel would stack
            // duplicate handlers.
            panel.onCloseSceneRequest += Panel_onCloseSceneRequest;
            panel.onRefreshSceneRequest += Panel_onRefreshSceneRequest;
            panel.onPanelClose += Panel_onPanelClose;

            panel.OpenFloatingPanel();
        });
    }

    /// <summary>
    /// The sender is cast with as, so a sender of another type is ignored.
    /// </summary>
    private static void Panel_onPanelClose(object sender, EventArgs e)
    {
        RefreshCloseScenePopupPanel panel = sender as RefreshCloseScenePopupPanel;

        if (panel != null)
        {
            panel.onCloseSceneRequest -= Panel_onCloseSceneRequest;
            panel.onRefreshSceneRequest -= Panel_onRefreshSceneRequest;
            panel.onPanelClose -= Panel_onPanelClose;
        }
    }

    /// <summary>
    /// Refresh means close then reopen; the rebuilt RmpScene has no created_by, so OpenScene
    /// decides read-only from the dashboard data.
    /// </summary>
    private static async void Panel_onRefreshSceneRequest(object sender, IStudioScene sceneToRefresh)
    {
        try
        {
            CloseScene(sceneToRefresh);
            await OpenScene(new RmpScene() { scene_id = sceneToRefresh.sceneId, team_id = sceneToRefresh.teamId, project_id = sceneToRefresh.projectId }, SceneOpenSources.REFRESH_SCENE);
        }
        catch (ErrorCodeException e)
        {
            // Errors that already carry an error code are shown as they are; anything else is
            // wrapped as a loading error for the scene id.
            ErrorPopupPanel.ShowMessage(e);
        }
        catch (Exception e)
        {
            ErrorPopupPanel.ShowMessage(new LoadingSceneException(sceneToRefresh?.sceneId, e));
        }
    }

    private static void Panel_onCloseSceneRequest(object sender, IStudioScene sceneToClose)
    {
        CloseScene(sceneToClose);
    }
    
    void ConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
    {
        if (isOnline)
        {
            NotificationSystem.Log("Internet connection re-established", NotificationType.Success);
        }
        else
        {
            NotificationSystem.Log("Internet connection lost", NotificationType.Error);
        }
    }

    /// <summary>
    /// New members get the avatar handler; when image bytes already exist, the UI is updated now on
    /// the main thread instead of waiting for an update event.
    /// </summary>
    void TeamMembers_onItemAdded(object sender, StudioUser e)
    {
        e.onAvatarUpdated += StudioUser_onAvatarUpdated;

        if (e.avatarByteArray != null)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                StudioUIManager.SetTeamMemberAvatar(e);
            });
        }
    }

    void TeamMembers_onItemRemoved(object sender, StudioUser e)
    {
        if (e != null)
        {
            e.onAvatarUpdated -= StudioUser_onAvatarUpdated;
        }
    }

    /// <summary>
    /// Static so the static ChangeTeam can remove it from members before switching teams.
    /// </summary>
    static void StudioUser_onAvatarUpdated(object sender, EventArgs e)
    {
        AsyncThread.RunOnMainThread(() =>
        {
            StudioUIManager.SetTeamMemberAvatar(sender as StudioUser);
        });
    }

    /// <summary>
    /// The cleanup runs on the main thread and clears the logged-in user and four texture caches,
    /// including team avatars, which a team change keeps.
    /// </summary>
    void LoginAPI_onUserLogout(object sender, StudioUser e)
    {
        try
        {
            AsyncThread.RunOnMainThread(() =>
            {
                StudioUIManager.UpdateLoggedInUser(null);

                //Destroy textures because we are not using them
                StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.DashboardSceneThumbnails);
                StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.TeamLibraryPreviewImages);
                StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.TeamMemberAvatars);
                StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.TeamAvatars);
            });
        }
        catch (Exception exception)
        {
            s_logger.Error(exception, "Failed to handle log out tasks");
        }
    }

    /// <summary>
    /// Updates the UI user and the filter rules with the new user, then starts a Mixpanel session;
    /// the quit sequence tracks the matching session end.
    /// </summary>
    void LoginAPI_onUserLoginSuccess(object sender, StudioUser e)
    {
        StudioUIManager.UpdateLoggedInUser(e);
        FilteredEventListRuleManager.UpdateUser(e);
        mixPanelTrackingManager.TrackSessionStart();
    }
    
    void DeviceLimitManager_onRevokeDeviceRequest(object sender, RmpRevokeDeviceRequest e)
    {
        NotificationSystem.Log("This device had its access revoked from Jalvorix Studio. Please try to login again.", NotificationType.Error);
    }

    /// <summary>
    /// The message states the account's device limit from the event, worded singular or plural by
    /// SingularPluralCountText.
    /// </summary>
    void DeviceLimitManager_onDeviceAccessChanges(object sender, RmpUserDevices e)
    {
        NotificationSystem.Log("You logged into Jalvorix Studio on another device. Your account can only be logged into Jalvorix Studio on " + UiUtilities.SingularPluralCountText(e.device_limit, "device") + " at once.", NotificationType.Error); 
    }

    /// <summary>
    /// Clears the thumbnail, library preview and member avatar caches but keeps team avatars, then
    /// stores the new team id and team.
    /// </summary>
    void TeamApi_onTeamChanged(object sender, TeamChangedEventArgs args)
    {
        //Destroy team images
        StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.DashboardSceneThumbnails);
        StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.TeamLibraryPreviewImages);
        StudioUIManager.DestroyAndClearTextureDictionary(StudioUIManager.cache.TeamMemberAvatars);

        StudioUIManager.UpdateTeamId(args.Team.team_id);

        StudioUIManager.config.selectedTeam.Value = args.Team;
    }

    /// <summary>
    /// Sending and receiving trigger messages each need the team entitlement and the user's
    /// setting, so losing the entitlement passes false for both even when the settings are on.
    /// </summary>
    void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
    {
        IPlanEntitlements planEntitlementsOrDefault = s_CommercialManager.GetSelectedTeamEntitlementsOrDefault();
        bool udpSendingMessageCheck = planEntitlementsOrDefault.AccessRecordingTriggerMessages && studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value;
        bool udpReceivingMessageCheck = planEntitlementsOrDefault.AccessRecordingTriggerMessages && studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value;
        StartTriggerMessages(udpSendingMessageCheck, udpReceivingMessageCheck, studioSettingsOptions.UDPTriggerMessagesPort.Value);
        
        //Simulate updated plan to finish RTs
        mixPanelTrackingManager.TrackUserPlanEntitlementsLoaded(s_CommercialManager.GetSelectedTeamEntitlementsOrDefault());

        // Admins get the admin URL with "Manage subscription", others the settings URL with
        // "Review subscription"; 3 days left reads "in <b>3 days</b>", and 0 or fewer reads
        // "today".
        if (UiUtilities.IsPlanExpiringSoon(e))
        {
            string urlToOpen = loginAPI.user.isAdmin ? GetCurrentTeamAdminUrl() : GetCurrentTeamSettingsUrl();
            string actionButtonText = loginAPI.user.isAdmin ? "Manage subscription" :"Review subscription";
            int days = CommercialManagerHelper.GetPlanExpiringInDays(e);
            string daysString = days > 0 ? $"in <b>{UiUtilities.SingularPluralCountText(days, "day")}</b>" : "today";
            BaseNotification notification = new BaseNotification($"Your Jalvorix {e.PlanType.GetDescription()} is expiring {daysString}</b>", NotificationType.Error,actionButtonText, () => { Application.OpenURL(urlToOpen); });

            // Shown as a persistent notification under PLAN_EXPIRING_SOON and removed by the same
            // id once the plan is no longer close to expiring.
            NotificationPanelManager.TryShowPersistentNotification(PersistentNotifications.PLAN_EXPIRING_SOON, notification);
        }
        else
        {
            NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.PLAN_EXPIRING_SOON);
        }
    }
    
    /// <summary>
    /// Requires:
    /// - Login Validated
    /// - Dashboard is Inflated
    /// </summary>
    void TrackOpenApplicationSuccess(object sender, EventArgs eventArgs)
    {
        // A LoginController sender means the login form appeared first; otherwise the dashboard
        // loaded and the metric gets team count, a fixed 1, project count and 1 or 0 for an active
        // scene.
        if (sender is LoginController)
            s_openApplicationMetric?.Succeeded();
        else 
            s_openApplicationMetric?.Succeeded(teamAPI.rootData?.teams.Count ?? 0, 1, dashboardAPI.dashboardData?.projects.Count ?? 0, sceneManager.activeSceneId != null ? 1 : 0);

        // Cleared and unsubscribed from both events so the application open is reported only once
        // per run.
        s_openApplicationMetric = null;
        
        dashboardAPI.onDashboardDataLoaded -= TrackOpenApplicationSuccess;
        LoginController.onLoginFormShown -= TrackOpenApplicationSuccess;
        
        StudioRatingOptions studioRatingOptions = playerPrefs.studioRatingOptions;
        // Also counts this startup as an action for the rating options.
        studioRatingOptions.RegisterAction(false);
    }

    /// <summary>
    /// async void event handler; it removes itself first so only the first dashboard load looks at
    /// the command line.
    /// </summary>
    async void TryOpenSceneFromDeepLink(object sender, EventArgs eventArgs)
    {
        dashboardAPI.onDashboardDataLoaded -= TryOpenSceneFromDeepLink;

        string[] arguments = System.Environment.GetCommandLineArgs();

        // The first argument is the executable path, so one argument or fewer means no deep link
        // was given.
        if (arguments.Length <= 1)
        {
            return;
        }

        try
        {
            // The remaining arguments are joined with spaces and parsed as one deep link string.
            string joinedArguments = string.Join(" ", arguments.Skip(1));
            s_logger.Debug("Arguments: {arguments}", joinedArguments);

            // Continues when TryParse succeeds or still yields a result object.
            if (DeepLinkInfo.TryParse(Studio2Environment.Environment, joinedArguments, out var result) || result != null)
            {
                s_logger.Debug("UserId: {teamId}", result.UserId);
                s_logger.Debug("TeamId: {teamId}", result.TeamId);
                s_logger.Debug("ProjectId: {teamId}", result.ProjectId);
                s_logger.Debug("SceneId: {teamId}", result.SceneId);

                // Links for another user are logged and ignored rather than opened.
                if (result.UserId != loginAPI?.user?.userId?.Value)
                {
                    s_logger.Warning("Requested deep link not for the current logged in user: {UserId}", result.UserId);
                    return;
                }

                // The scene opens with source UNKNOWN, so tracking does not tell it apart from
                // other unknown sources.
                await OpenScene(new RmpScene { team_id = TeamId.FromString(result.TeamId), project_id = ProjectId.FromString(result.ProjectId), scene_id = SceneId.FromString(result.SceneId) }, SceneOpenSources.UNKNOWN);
            }
        }
        catch (Exception e)
        {
            //This go silently into the analytics pipe now as it didn't interrupt UX.
            s_logger.Error(e, "Failed to open scene from deep link");
        }
    }

    /// <summary>
    /// Forwards each finished sync's duration, syncer type and success flag to Mixpanel.
    /// </summary>
    void SyncFrameworkManager_onSyncingCompleted(object sender, SyncingCompletedArgs e)
    {
        mixPanelTrackingManager.TrackSyncTimeTaken(e.syncTimeInMillis, e.syncerType.ToString(), e.success);
    }

    /// <summary>
    /// Ignores everything until InitializeCore has created s_logger; of all Unity log types only
    /// Exception is forwarded.
    /// </summary>
    void Application_logMessageReceived(string logString, string stackTrace, LogType type)
    {
        if (s_logger == null)
            return;
        
        switch (type)
        {
            case LogType.Exception:
                //If we use LopContextProperty then this shouldn't log to the file sink!
                //With this setup, this goes to the console only
                using (Serilog.Context.LogContext.PushProperty("ExcludeUnity", true))
                {
                    // The pushed property applies only inside this using block, so later log calls
                    // do not carry it.
                    s_logger.Error("{LogString}\n{StackTrace}", logString, stackTrace);
                }
                break;
        }
    }

    /// <summary>
    /// Each folder opener creates its folder first so opening never targets a missing path.
    /// </summary>
    public static void OpenStudioLogFilesFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(LogFilePath);
        CrossPlatform.OpenFolder(LogFilePath);
    }
    
    public static void OpenUsbDeviceLogFilesFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(UsbLogFilePath);
        CrossPlatform.OpenFolder(UsbLogFilePath);
    }
    
    public static void OpenErrorLogFilesFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(ErrorLogFilePath);
        CrossPlatform.OpenFolder(ErrorLogFilePath);
    }

    /// <param name="logFileName">
    /// The log file name with or without the "*.log" extension
    /// </param>
    public static string GetErrorLogFullPath(string logFileName)
    {
        return Path.Combine(ErrorLogFilePath, GetLogFileName(logFileName));
    }
    
    /// <param name="logFileName">
    /// The log file name with or without the "*.log" extension
    /// </param>
    public static void OpenErrorLogFile(string logFileName)
    {
        // Opens the file without creating it, unlike the folder helpers above.
        CrossPlatform.OpenFile(GetErrorLogFullPath(logFileName));
    }
    
    public static void OpenDeviceRecordingsFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(DeviceServiceLogFilePath);
        CrossPlatform.OpenFolder(DeviceServiceLogFilePath);
    }

    /// <summary>
    /// Called with values already combined by the caller; the entitlement handler passes gated
    /// flags, the settings handlers pass raw ones.
    /// </summary>
    void StartTriggerMessages(bool isSendUDPTriggerMessagesEnabled, bool isReceiveUDPTriggerMessagesEnabled, int UDPTriggerMessagesPort)
    {
        studio.StartTriggerMessages(isSendUDPTriggerMessagesEnabled, isReceiveUDPTriggerMessagesEnabled, UDPTriggerMessagesPort);
    }

    /// <summary>
    /// Need to call this when we make a breaking change to the PlayerPrefs on the Studio2
    /// </summary>
    [Button]
    public void ClearPlayerPrefs()
    {
        // Exposed as an inspector button through the Button attribute and deletes every saved
        // player preference.
        StudioPlayerPrefs.DeleteAll();
    }

    /// <returns>A scheduler that can handle export tasks</returns>
    public static ITaskScheduler GetExportScheduler()
    {
        // Returns the runtime's scheduler directly and throws if the runtime was never created.
        return studio.exportClipScheduler;
    }

    /// <summary>
    /// <p>Schedule a task to export a scene to a file.</p>
    /// </summary>
    /// <param name="scene">The scene to export</param>
    /// <param name="options">The options the export will follow</param>
    /// <param name="progressor">Progressor object to communicate progress to the scheduler</param>
    /// <param name="cTokenSource">Cancellation token</param>
    /// <param name="onTaskInitiated">Callback for when the task has started</param>
    /// <param name="onTaskCompleted">Callback for when the task has completed</param>
    /// <param name="onTaskCancelled">Callback for when the task has been cancelled</param>
    /// <param name="onExceptionThrown">Callback for when an exception has been thrown</param>
    /// <returns>A task representing the export task that is about to be scheduled</returns>
    public static Task ScheduleExportTask(
        IStudioScene scene,
        ExportTask options,
        Progress<float> progressor,
        CancellationTokenSource cTokenSource,
        Action onTaskInitiated = null,
        Action onTaskCompleted = null,
        Action onTaskCancelled = null,
        Action<Exception> onExceptionThrown = null
    )
    {
        // Forwards every argument unchanged; how callbacks and cancellation behave is decided by
        // the runtime.
        return studio.ScheduleExportTask(scene, options, progressor, cTokenSource, onTaskInitiated, onTaskCompleted, onTaskCancelled, onExceptionThrown);
    }

    /// <summary>
    ///     Resets the currently selected export options to the default values
    ///     based on the currently selected team's entitlements.
    /// </summary>
    /// <param name="options">The reference to the currently selected export options</param>
    public static void ResetExportOptionsToActiveTeamEntitlementsDefaults(ref ExportOptions options)
    {
        // Passes the options by reference so the runtime's reset replaces the caller's variable.
        studio.ResetExportOptionsToActiveTeamEntitlementsDefaults(ref options);
    }

    /// <summary>
    /// Send calibration data to device over wifi based on given calibration input
    /// </summary>
    public static async Task CalibrateActor(IStudioCommandStack studioScene, NewtonComponent newtonComponent, CommandAPICalibrationInput calibrationInput)
    {
        await studio.CalibrateActor(studioScene, newtonComponent, calibrationInput);
    }

    /// <summary>
    /// Will evaluate if it's necessary some action for when remote changes are detected after connection is established.
    /// </summary>
    public static void OnRemoteChangesDetected(object sender, EventArgs args)
    {
        // Does the same as SceneAPI_onRemoteChangesDetected for callers outside this class,
        // including the handler cleanup on panel close.
        AsyncThread.RunOnMainThread(() =>
        {
            RefreshCloseScenePopupPanel panel = FloatingPanel.Get<RefreshCloseScenePopupPanel>(FloatingPanelIdentity.REFRESH_CLOSE_SCENE_PANEL);

            panel.SetActiveScene(sceneManager.GetActiveIStudioScene());
            
            panel.onCloseSceneRequest += Panel_onCloseSceneRequest;
            panel.onRefreshSceneRequest += Panel_onRefreshSceneRequest;
            panel.onPanelClose += Panel_onPanelClose;

            panel.OpenFloatingPanel();
        });
    }
    
    /// <summary>
    /// This is used after things like: OpenScene, AddSceneParents, AddSceneCharacter to tell StudioServices that we want to get the server state.
    /// </summary>
    public static void SyncActiveSceneAsync()
    {
        // A missing active scene is a silent no-op.
        StudioScene scene = sceneManager.GetActiveStudioScene();
        
        if(scene == null)
            return;
        
        // Only requests a sync and returns; despite the name, nothing here is awaited.
        studio.sceneSyncing.RequestSync(scene.sceneAPI, scene.teamId, scene.projectId, scene.sceneId);
    }
    
    public static async Task SyncDashboardAsync()
    {
        // Syncs the dashboard of the team currently selected in the runtime.
        await studio.SyncDashboard(studio.teamAPI.selectedTeamId);
    }

    /// <summary>
    /// The recording and calibration markers are null-safe and do nothing before the runtime
    /// exists.
    /// </summary>
    public static void MarkStartRecording()
    {
        studio?.MarkStartRecording();
    }

    public static void MarkStopRecording()
    {
        studio?.MarkStopRecording();
    }

    public static void MarkCalibrating(bool calibrating)
    {
        studio?.MarkCalibrating(calibrating);
    }

    /// <summary>
    /// Handle returned by RegisterMessageReceiver; disposing it runs the removal callback given at
    /// creation.
    /// </summary>
    private class LogMessageReceiverEntry : IDisposable
    {
        public Action<string, string, LogType> Action { get; }
        private readonly Action<LogMessageReceiverEntry> _onDispose;

        public LogMessageReceiverEntry(Action<string, string, LogType> action, Action<LogMessageReceiverEntry> onDispose)
        {
            Action = action;
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            // Passes itself so the callback removes this exact entry, even when another entry
            // wraps the same action.
            _onDispose.Invoke(this);
        }
    }
}
