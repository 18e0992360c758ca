/*
 * Tracks one scene asset's sync state and upload progress, raising onStatusUpdated on each change.
 */
using System;
using GarmeDor.models;

namespace StudioRuntimes.Syncing
{
    /// <summary>One asset of a scene being synced.</summary>
    public class SyncingSceneItem
    {
        public event EventHandler<SyncItemStatus> onStatusUpdated;

        public RmpAssetBase RmpSceneAsset { get; }
        public SyncProgress Progress { get; } = new SyncProgress();
        public SyncItemStatus status { get; private set; } = SyncItemStatus.WAITING;
        public Exception Error { get; private set; }

        public SyncingSceneItem(RmpAssetBase asset)
        {
            RmpSceneAsset = asset;
        }

        public void SetStatus(SyncItemStatus newStatus, Exception error = null)
        {
            status = newStatus;
            Error = error;
            // Progress reaches 1 before the status event fires, so status listeners already see it
            // full. Other statuses leave progress as it was.
            if (newStatus == SyncItemStatus.SYNCED)
                Progress.Report(1f);
            onStatusUpdated?.Invoke(this, newStatus);
        }
    }
}
