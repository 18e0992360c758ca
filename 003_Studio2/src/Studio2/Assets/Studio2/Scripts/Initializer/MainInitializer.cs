using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Entities.Abstractions.Helper;
using Entities.Helper;
using GarmeDor.models;
using GarmeDor.models.auth;
using Serilog;
using Studio2.Scripts;
using Studio2.Scripts.Managers;
using Jalvorix.Configuration;
using Studio2.Scripts.Views.Splash;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.Syncing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;
using Path = System.IO.Path;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using UpdateType = StudioRuntimes.IVersionInfo.VersionUpdateType;

public class MainInitializer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private LoadAllScenes _sceneLoader;
    [SerializeField] private StudioRuntimeUnity _runtimeUnity;
    [SerializeField] private StudioUpdateManager _updateManager;
    [SerializeField] private JalvorixProfilerViewer _profiler;
    [SerializeField] private SplashScreen _splashScreen;

    private ILogger _logger;

    private void Start()
    {
        _logger = Logger.GetLogger<MainInitializer>().WithUnityContext(this);

        SceneManager.sceneLoaded += UnitySceneManager_sceneLoaded;

        const string debugModeToken = "-debug_mode";
        var args = GetCommandLineArgs();
        bool inDebugMode = args.TryGetValue(debugModeToken, out string debugModeValue);

        BuildVersionFileReader.SetInDebugMode(inDebugMode);

        Debug.Log($"inDebugMode={inDebugMode}");

        StartCoroutine(StartupCoroutine(inDebugMode));
    }

    private Dictionary<string,string> GetCommandLineArgs()
    {
        var outDictionary = new Dictionary<string, string>();
        var args = Environment.GetCommandLineArgs();
        for (var i = 0; i < args.Length; i++)
        {
            var lower = args[i].ToLower();
            if (lower.StartsWith("-"))
            {
                var nextValue = i < args.Length - 1 ? args[i + 1].ToLower() : null;
                nextValue = nextValue?.StartsWith("-") == true ? null : nextValue;
                outDictionary.Add(lower, nextValue);
            }
        }
        return outDictionary;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= UnitySceneManager_sceneLoaded;
    }

    void UnitySceneManager_sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        StartCoroutine(ProgressLog($"Loaded {scene.name} {loadSceneMode}"));
    }

    private IEnumerator StartupCoroutine(bool inDebugMode)
    {
        yield return ProgressLog("STARTING");

        var systemInfo = new Studio2.Scripts.Managers.SystemInfo
        {
            OperatingSystem = UnityEngine.SystemInfo.operatingSystem,
            CurrentResolutionWidth = Screen.currentResolution.width,
            CurrentResolutionHeight = Screen.currentResolution.height,
            Dpi = Screen.dpi
        };

        string persistentDataPath = EnvConfig(inDebugMode);

        _splashScreen.Initialize(BuildVersionFileReader.EnvironmentVersion);
        _splashScreen.Show();
        _splashScreen.SetShowLoadingSpinner(true);

        yield return ProgressLog("StudioRuntimeUnity InitializeCore start");
        var runtimeInitCoreTask = _runtimeUnity.InitializeCore(systemInfo, persistentDataPath);
        yield return new WaitUntil(() => runtimeInitCoreTask.IsCompleted);
        if (runtimeInitCoreTask.IsFaulted)
        {
            if (runtimeInitCoreTask.Exception != null)
            {
                _splashScreen.AddProgressExceptionText(runtimeInitCoreTask.Exception.Message);
                _logger.Error(runtimeInitCoreTask.Exception, "Error initializing core StudioRuntimeUnity");
            }
            else
            {
                _splashScreen.AddProgressExceptionText("Error initializing core StudioRuntimeUnity");
                _logger.Error("Error initializing core StudioRuntimeUnity");
            }
            yield break;
        }

        yield return ProgressLog("StudioRuntimeUnity InternetConnectivityManager start");
        var internetConnectivityManagerTask = _runtimeUnity.CreateInternetConnectivityManagerAsync();
        yield return new WaitUntil(() => internetConnectivityManagerTask.IsCompleted);
        if (internetConnectivityManagerTask.IsFaulted)
        {
            ProcessError(internetConnectivityManagerTask.Exception, "Error initializing InternetConnectivityManager");
            yield break;
        }

        var internetConnectivityManager = internetConnectivityManagerTask.Result;

        if (internetConnectivityManager.hasInternetConnectivity)
        {
            yield return TryUpdateStudio(
                SettingsManager.Current,
                BuildVersionFileReader.Version,
                Studio2Platform.Platform,
                Studio2Environment.Environment,
                StudioRuntimeUnity.mixPanelTrackingManager);
        }

        yield return ProgressLog("StudioRuntimeUnity InitializeRuntime start");
        var runtimeInitTask = _runtimeUnity.InitializeRuntime(systemInfo, internetConnectivityManager, persistentDataPath);
        yield return new WaitUntil(() => runtimeInitTask.IsCompleted);
        if (runtimeInitTask.IsFaulted)
        {
            ProcessError(runtimeInitTask.Exception, "Error initializing StudioRuntimeUnity");
            yield break;
        }
        yield return ProgressLog("StudioRuntimeUnity InitializeRuntime end");

        yield return ProgressLog("JalvorixProfilerViewer Init start");
        try
        {
            _profiler.Initialize(_runtimeUnity);
        }
        catch (Exception e)
        {
            _splashScreen.AddProgressExceptionText(e.ToString());
            _logger.Error(e, "Error initializing Profiler Viewer");
            Debug.LogError(e);
        }

        yield return ProgressLog("JalvorixProfilerViewer Init end");

        yield return ProgressLog("LoadScenes start");
        yield return _sceneLoader.LoadScenesAsync();
        yield return ProgressLog("LoadScenes end");

        yield return _splashScreen.FadeOut();
        yield return ProgressLog("INITIALIZATION COMPLETE");

        StudioRuntimeUnity.mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.STUDIO_STARTED);
    }

    private void ProcessError(Exception exception, string errorMessage)
    {
        if (exception != null)
        {
            if (exception is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.Flatten().InnerExceptions)
                {
                    _splashScreen.AddProgressExceptionText(innerException.Message);
                }
            }
            else
            {
                _splashScreen.AddProgressExceptionText(exception.Message);
            }
        }
        else
        {
            _splashScreen.AddProgressExceptionText(errorMessage);
        }

        _logger.Error(exception, errorMessage);
    }

    private IEnumerator TryUpdateStudio(
        ISettings settings,
        Version currentVersion,
        RmpUserPlatform platform,
        AuthEnvironment environment,
        IStudioMixPanelTrackingManager trackingManager)
    {

        bool disableVersionChecks = false;

#if UNITY_EDITOR
        disableVersionChecks = true;
#endif
        // Disable version checks if BuildVersionFileReader.IsLocalBuild
        if (SettingsManager.Current.GetValue(
                "StudioUpdater:DisableVersionChecks",
            disableVersionChecks || BuildVersionFileReader.IsLocalBuild))
        {
            yield break;
        }

        yield return ProgressLog("UpdateManager initialize start");

        try
        {
            var updaterInitTask = _updateManager.Initialize(settings, currentVersion, platform, environment,
                trackingManager);
            yield return new WaitUntil(() => updaterInitTask.IsCompleted);
            if (updaterInitTask.IsFaulted)
            {
                yield return ProgressLog($"An error occurred while checking for Studio version. {updaterInitTask.Exception}");
            }

            if (!ShouldForceUpdate())
            {
                yield break;
            }

            _splashScreen.SetShowLoadingSpinner(false);
            _splashScreen.ShowCancelButton = _updateManager.NewVersionInfo.UpdateType != UpdateType.Forced;
            _splashScreen.CancelButtonText = "Cancel";

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                void PerformStudioUpdateCanceled(object _, EventArgs __)
                {
                    // Disable the cancel button, cancel the operation, and disable further version checks.
                    _splashScreen.IsCancelButtonInteractable = false;
                    _splashScreen.CancelButtonText = "Cancelling...";
                    cancellationTokenSource.Cancel();
                    StudioRuntimeUnity.playerPrefs.StudioVersionChecks.SkipVersion(_updateManager.NewVersionInfo.Version);
                }

                _splashScreen.CancelActionRequested += PerformStudioUpdateCanceled;
                try
                {
                    var updaterUpdateTask = _updateManager.PerformStudioUpdate(
                        OnStudioUpdateProgress,
                        (message) => _splashScreen.SetStatusMessage(message),
                        StudioUpdateManager.UpdateSource.Startup,
                        cancellationTokenSource.Token);
                    yield return new WaitUntil(() => updaterUpdateTask.IsCompleted);
                    if (updaterUpdateTask.IsFaulted)
                    {
                        yield return ProgressLog($"An error occurred while checking for Studio version. {updaterUpdateTask.Exception}");
                    }
                }
                finally
                {
                    _splashScreen.CancelActionRequested -= PerformStudioUpdateCanceled;
                    _splashScreen.CancelButtonText = "Cancel";
                    _splashScreen.IsCancelButtonInteractable = true;
                }
            }
            finally
            {
                cancellationTokenSource?.Dispose();
            }
        }
        finally
        {
            _splashScreen.ShowCancelButton = false;
            _splashScreen.SetShowLoadingSpinner(true);
        }

        yield return ProgressLog("UpdateManager initialize end");
    }


    bool ShouldForceUpdate()
    {
        // Respect auto update setting if outdated version and not forced.
        return _updateManager.NewVersionAvailable && (_updateManager.NewVersionInfo.UpdateType == UpdateType.Forced
            || (bool)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.AutomaticallyUpdateStudio);
    }

    private void OnStudioUpdateProgress(int? e)
    {
        if (e == null)
        {
            _splashScreen.SetShowProgressBar(false);
            return;
        }

        if (!_splashScreen.ShowProgressBar)
        {
            _splashScreen.SetShowProgressBar(true);
        }

        _splashScreen.SetProgressPercentage(e.Value);
    }

    private string EnvConfig(bool inDebugMode)
    {
        var basePath = Application.streamingAssetsPath;

        SettingsManager.AddFile(Path.Combine(basePath, "settings.json"), false);
        SettingsManager.AddFile(Path.Combine(basePath, "settings.local.json"), true);
        if (inDebugMode)
        {
            SettingsManager.AddFile(Path.Combine(basePath, "settings.debug.json"), true);
        }
        
        Studio2Environment.ConfigureStudioEnvironment(SettingsManager.Current);
        
        var persistentDataPath = Path.Combine(Application.persistentDataPath, $"{Studio2Environment.Environment}");
        SettingsManager.AddFile(Path.Combine(persistentDataPath, "settings.local.json"), true);
        
        FeatureFlags.NewSyncingFramework.SetEnabled(SettingsManager.Current);
        FeatureFlags.TeamSharedScenes.SetEnabled(SettingsManager.Current);
        FeatureFlags.EntitiesResilience.SetEnabled(SettingsManager.Current);
        FeatureFlags.NewFootLocks.SetEnabled(SettingsManager.Current);

        return persistentDataPath;
    }
    
    private IEnumerator ProgressLog(string eventToLog)
    {
        _splashScreen.AddProgressText(eventToLog);
        _logger.Verbose(eventToLog);
        yield return null;
    }
}
