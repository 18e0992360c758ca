/*
 * Groups the items being synced for one scene and re-raises each item's status change as the
 * scene's own event.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Syncing
{
    /// <summary>An open scene with the items of it that are being synced; its status follows its items'.</summary>
    public class SyncedScene
    {
        public event EventHandler<SyncStatusChangedEventArgs> onSyncStatusChanged;

        public ProjectId projectId { get; }
        public SceneId sceneId { get; }
        public EventList<SyncingSceneItem> syncingItems { get; } = new EventList<SyncingSceneItem>();
        /// <summary>
        /// The error of the first failed item in list order, or null when no item failed.
        /// </summary>
        public Exception Error => syncingItems.FirstOrDefault(i => i.status == SyncItemStatus.FAILED)?.Error;

        public SyncedScene(ProjectId projectId, SceneId sceneId)
        {
            this.projectId = projectId;
            this.sceneId = sceneId;
        }

        public SyncingSceneItem Add(GarmeDor.models.RmpAssetBase asset)
        {
            var item = new SyncingSceneItem(asset);
            // The handler reads item.Error when the event fires, after SetStatus has stored it, so
            // the scene event carries the error of that same change.
            item.onStatusUpdated += (_, status) => onSyncStatusChanged?.Invoke(this, new SyncStatusChangedEventArgs(status, item.Error));
            syncingItems.Add(item);
            return item;
        }
    }
}
