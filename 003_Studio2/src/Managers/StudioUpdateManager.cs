using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using UnityEngine;
using Assets.Studio2.Scripts.UI;

public class StudioUpdateManager : MonoBehaviour
{
    private StudioUpdater _updater;
    private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
    private Version _currentVersion;
    
    #if UNITY_EDITOR
    private readonly bool _isUnityEditor = true;
    #else
    private readonly bool _isUnityEditor = false;
    #endif
    
    public static StudioUpdateManager Instance { get; private set; }

    public bool NewVersionAvailable => _updater?.NewVersionAvailable ?? false;

    public IVersionInfo NewVersionInfo => _updater?.LatestVersionInfo;

    void Awake()
    {
        Instance = this;
    }

    public async Task Initialize(ISettings settings, Version currentVersion, RmpUserPlatform platform, AuthEnvironment environment, IStudioMixPanelTrackingManager mixPanelTrackingManager)
    {
        _mixPanelTrackingManager = mixPanelTrackingManager;
        _currentVersion = currentVersion;
        if (settings.GetValue("StudioUpdater:DisableVersionChecks", _isUnityEditor || BuildVersionFileReader.IsLocalBuild))
        {
            return;
        }

        _updater = new StudioUpdater(settings, currentVersion, platform, environment);
        await _updater.GetVersionInfoAsync();
    }

    public enum UpdateSource
    {
        Startup,
        UpdatePanel
    }

    public async Task PerformStudioUpdate(Action<int?> onProgress, Action<string> onStatusUpdate,
        UpdateSource source, CancellationToken cancellationToken)
    {
        int lastProgress = 0;

        var progressReport = new Action<DownloadProgress>(p =>
        {
            if (!p.TotalLength.HasValue) return;

            var progress = GetDownloadProgressPercentage(p.BytesRead, p.TotalLength.Value);
            if (lastProgress == progress) return;
            
            lastProgress = progress;
            onProgress?.Invoke(progress);
        });

        string overallReleaseNotes;
        try
        {
            overallReleaseNotes = await _updater.GetVersionInfoAsync();
        }
        catch (Exception)
        {
            // No internet connection, use cached version number
            if (_updater.LatestVersionInfo.Version == null)
            {
                onStatusUpdate("There is no internet connection.");
            }
            overallReleaseNotes = "...so can't download the version number. Or the release notes.";
        }
        onStatusUpdate($"Preparing to update to version {_updater.LatestVersionInfo.Version}:<br>{overallReleaseNotes}");
        Debug.Log($"Starting update to version {_updater.LatestVersionInfo.Version}");

        // Apply update
        await _updater.DownloadAndApplyToCurrentDirectoryAsync(progressReport, cancellationToken);

        _mixPanelTrackingManager.TrackStudioUpdateAttempt(_updater.LatestVersionInfo, _currentVersion, true, source);

        Debug.Log("Waiting for Logger to shut down...");
        // Shutdown studio to release DLL lock, must wait for this else updater test might not release lock
        Serilog.Log.CloseAndFlush(); // breaks logging if called too early
        Debug.Log("Logger shutdown");

        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            _updater.TestApplyDownloadInNewDirectory();
        }


        _updater.StartNewStudioAndQuit();

        Debug.Log("Updated successfully");
    }

    private int GetDownloadProgressPercentage(float currentBytes, float totalBytes)
        => (int) (currentBytes / totalBytes * 100f);
}
