/*
 * Reports one finished sync run: the elapsed milliseconds, the syncer's type name, whether it
 * succeeded and how many bytes it transferred.
 */
using System;

namespace StudioRuntimes.Syncing
{
    public class SyncingCompletedArgs : EventArgs
    {
        public long syncTimeInMillis { get; }
        public string syncerType { get; }
        public bool success { get; }
        public long bytesSynced { get; }

        public SyncingCompletedArgs(long syncTimeInMillis, string syncerType, bool success, long bytesSynced)
        {
            this.bytesSynced = bytesSynced;
            this.syncTimeInMillis = syncTimeInMillis;
            this.syncerType = syncerType;
            this.success = success;
        }
    }
}
