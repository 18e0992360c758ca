/*
 * Carries an item's new SyncItemStatus together with the error set with it, which is null when
 * none was given.
 */
using System;

namespace StudioRuntimes.Syncing
{
    public class SyncStatusChangedEventArgs : EventArgs
    {
        public SyncItemStatus Status { get; }
        public Exception Error { get; }

        public SyncStatusChangedEventArgs(SyncItemStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }
    }
}
