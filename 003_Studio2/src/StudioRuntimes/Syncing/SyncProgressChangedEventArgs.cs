/*
 * Reports batch sync progress as items done over items total, together with the transfer speed.
 */
using System;

namespace StudioRuntimes.Syncing
{
    public class SyncProgressChangedEventArgs : EventArgs
    {
        public float progress { get; }
        /// <summary>KB/s.</summary>
        public float currentSyncSpeed { get; }
        public int totalItemsToSync { get; }
        public int itemsSynced { get; }

        public SyncProgressChangedEventArgs(int itemsSynced, int totalItemsToSync, float currentSyncSpeed)
        {
            this.itemsSynced = itemsSynced;
            this.totalItemsToSync = totalItemsToSync;
            this.currentSyncSpeed = currentSyncSpeed;
            // The float cast avoids integer division, so 3 of 4 gives 0.75 rather than 0. An empty
            // batch counts as complete, 1.
            progress = totalItemsToSync == 0 ? 1f : itemsSynced / (float)totalItemsToSync;
        }
    }
}
