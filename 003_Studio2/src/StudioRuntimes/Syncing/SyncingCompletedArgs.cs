using System;

namespace StudioRuntimes.Syncing
{
    public class SyncingCompletedArgs : EventArgs
    {
        public long syncTimeInMillis { get; }
        public string syncerType { get; }
        public bool success { get; }

        public SyncingCompletedArgs(long syncTimeInMillis, string syncerType, bool success)
        {
            this.syncTimeInMillis = syncTimeInMillis;
            this.syncerType = syncerType;
            this.success = success;
        }
    }
}
