/*
 * Answers ISyncFrameworkManager queries with fixed local values. Both date queries return the
 * current local time at the moment of the call, and the dashboard query returns a new empty list
 * on each call. The three events are declared but never raised in this class, and syncStatus
 * always holds its type's default.
 */
using System;
using Entities.Abstractions.Generics;
using StudioRuntimes.Managers;
using StudioRuntimes.Syncing;
using Task = System.Threading.Tasks.Task;

namespace Studio2.Scripts.Managers.Standalone
{
    public class SyncFrameworkManagerDummy : ISyncFrameworkManager
    {
        public event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;
        public event EventHandler<SyncProgressChangedEventArgs> onSyncProgressUpdated;
        public event EventHandler<SyncingCompletedArgs> onSyncingCompleted;

        /// <summary>
        /// Never null, so callers never see the no-sync-date case from this class.
        /// </summary>
        public DateTime? GetLastSyncedDate()
        {
            return DateTime.Now;
        }

        public DateTime GetTokenExpirationDate()
        {
            return DateTime.Now;
        }

        public EventList<SyncingDashboardItem> GetDashboardSyncingItems()
        {
            return new EventList<SyncingDashboardItem>();
        }

        public EventList<SyncedScene> GetSceneSyncingData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get-only auto-property with no initializer or setter, so it keeps the default SyncStatus
        /// value.
        /// </summary>
        public SyncStatus syncStatus { get; }
    }
}
