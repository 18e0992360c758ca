/*
 * Carries the cloud connection's new SyncStatus to event handlers.
 */
using System;

namespace StudioRuntimes.Syncing
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public SyncStatus status { get; }

        public ConnectionStatusChangedEventArgs(SyncStatus status)
        {
            this.status = status;
        }
    }
}
