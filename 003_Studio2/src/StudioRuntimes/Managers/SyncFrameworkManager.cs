/*
 * Tracks cloud syncing for the views by listening to SceneSyncing's start and completion events
 * and to connectivity changes, and re-raises them as progress and status events. The status is
 * worked out on each read from connectivity and the upload counters, so every handler updates the
 * counters before it raises the status.
 */
using System;
using Entities.Abstractions.Generics;
using StudioRuntimes.Login;
using StudioRuntimes.Syncing;

namespace StudioRuntimes.Managers
{
    /// <summary>The state of the cloud syncing: online or not, the scenes being uploaded, and when it last succeeded.</summary>
    public class SyncFrameworkManager : ISyncFrameworkManager
    {
        private readonly IInternetConnectivityManager _connectivityManager;
        private readonly ILoginAPI _loginAPI;
        private readonly EventList<SyncingDashboardItem> _dashboardItems = new EventList<SyncingDashboardItem>();
        private readonly EventList<SyncedScene> _scenes = new EventList<SyncedScene>();
        private DateTime? _lastSynced;
        /// <summary>
        /// _uploading counts the syncs started and not yet completed; _total and _done count the
        /// syncs started and completed in the current batch, and both go back to zero once nothing
        /// is uploading.
        /// </summary>
        private int _uploading;
        private int _total;
        private int _done;
        private bool _failed;

        public event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;
        public event EventHandler<SyncProgressChangedEventArgs> onSyncProgressUpdated;
        public event EventHandler<SyncingCompletedArgs> onSyncingCompleted;

        /// <summary>
        /// Offline wins even with uploads in flight; otherwise any upload in flight means syncing,
        /// and only when idle does the last result pick error or up to date.
        /// </summary>
        public SyncStatus syncStatus => !_connectivityManager.hasInternetConnectivity ? SyncStatus.OFFLINE
            : _uploading > 0 ? SyncStatus.SYNCING : _failed ? SyncStatus.ERROR : SyncStatus.UP_TO_DATE;

        public SyncFrameworkManager(IInternetConnectivityManager connectivityManager, ILoginAPI loginAPI, SceneSyncing sceneSyncing)
        {
            _connectivityManager = connectivityManager;
            _loginAPI = loginAPI;
            _connectivityManager.onInternetConnectivityChanged += (_, _) => onConnectionStateChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(syncStatus));
            sceneSyncing.onSyncingStarted += (_, scene) => BeginSync(scene);
            sceneSyncing.onSyncingCompleted += SceneSyncing_onSyncingCompleted;
        }

        private void BeginSync(SyncedScene scene)
        {
            _uploading++;
            _total++;
            _scenes.Add(scene);
            onSyncProgressUpdated?.Invoke(this, new SyncProgressChangedEventArgs(_done, _total, 0f));
            onConnectionStateChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(syncStatus));
        }

        private void SceneSyncing_onSyncingCompleted(object sender, SyncingCompletedArgs e)
        {
            if (_uploading > 0)
                _uploading--;
            _done++;
            // Only the latest completion sets the error state, so a later success clears an
            // earlier failure.
            _failed = !e.success;
            if (e.success)
                _lastSynced = DateTime.Now;
            // Speed in KB per second: 2,048,000 bytes in 2000 ms give 2000 KB / 2000 × 1000 =
            // 1000; Math.Max keeps a zero time from dividing by zero.
            onSyncProgressUpdated?.Invoke(this, new SyncProgressChangedEventArgs(_done, _total, e.bytesSynced / 1024f / Math.Max(e.syncTimeInMillis, 1) * 1000f));
            if (_uploading == 0)
            {
                // When the batch ends, scenes that finished without an error leave the list, so
                // only failed ones stay.
                _scenes.RemoveAll(s => s.Error == null);
                _total = _done = 0;
            }
            onConnectionStateChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(syncStatus));
            onSyncingCompleted?.Invoke(this, e);
        }

        public DateTime? GetLastSyncedDate() => _lastSynced;

        /// <summary>When the signed-in session's tokens expire; until then the program works offline.</summary>
        public DateTime GetTokenExpirationDate() => _loginAPI.userSession?.expirationTime ?? DateTime.MinValue;

        public EventList<SyncingDashboardItem> GetDashboardSyncingItems() => _dashboardItems;

        public EventList<SyncedScene> GetSceneSyncingData() => _scenes;
    }
}
