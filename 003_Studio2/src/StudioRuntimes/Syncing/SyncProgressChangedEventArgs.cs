using System;

namespace StudioRuntimes.Syncing
{
    public class SyncProgressChangedEventArgs : EventArgs
    {
        public float progress { get; }

        public SyncProgressChangedEventArgs(float progress)
        {
            this.progress = progress;
        }
    }
}
