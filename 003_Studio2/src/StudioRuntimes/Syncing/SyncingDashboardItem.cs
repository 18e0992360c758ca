using System;

namespace StudioRuntimes.Syncing
{
    /// <summary>A dashboard element (project or scene) waiting to be synced, with its state.</summary>
    public class SyncingDashboardItem
    {
        public event EventHandler<SyncItemStatus> onStatusChanged;

        public string name { get; }
        public SyncItemStatus status { get; private set; }

        public SyncingDashboardItem(string name, SyncItemStatus status)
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
