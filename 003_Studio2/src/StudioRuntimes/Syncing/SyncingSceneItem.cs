using System;

namespace StudioRuntimes.Syncing
{
    /// <summary>One element of a scene being synced.</summary>
    public class SyncingSceneItem
    {
        public event EventHandler<SyncItemStatus> onStatusChanged;

        public string name { get; }
        public SyncItemStatus status { get; private set; }

        public SyncingSceneItem(string name, SyncItemStatus status)
        {
            this.name = name;
            this.status = status;
        }

        public void SetStatus(SyncItemStatus newStatus)
        {
            status = newStatus;
            onStatusChanged?.Invoke(this, newStatus);
        }
    }
}
