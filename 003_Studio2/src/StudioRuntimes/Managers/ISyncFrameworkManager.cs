/*
 * Declares the readers of the sync state: events for connection changes, progress and completion,
 * the current SyncStatus and the token's expiry. It also returns the dashboard items and scenes
 * being synced as event lists.
 */
using System;
using Entities.Abstractions.Generics;
using StudioRuntimes.Syncing;

namespace StudioRuntimes.Managers
{
    /// <summary>The state of the cloud syncing of the dashboard and the open scenes.</summary>
    public interface ISyncFrameworkManager
    {
        event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;
        event EventHandler<SyncProgressChangedEventArgs> onSyncProgressUpdated;
        event EventHandler<SyncingCompletedArgs> onSyncingCompleted;
        /// <summary>
        /// Nullable, so callers must handle having no date.
        /// </summary>
        DateTime? GetLastSyncedDate();
        DateTime GetTokenExpirationDate();
        EventList<SyncingDashboardItem> GetDashboardSyncingItems();
        EventList<SyncedScene> GetSceneSyncingData();
        SyncStatus syncStatus { get; }
    }
}
