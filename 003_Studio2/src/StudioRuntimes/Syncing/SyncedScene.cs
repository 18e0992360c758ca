using Entities.Abstractions.Generics;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Syncing
{
    /// <summary>An open scene with the items of it that are being synced.</summary>
    public class SyncedScene
    {
        public SceneId sceneId { get; }
        public string name { get; }
        public EventList<SyncingSceneItem> items { get; } = new EventList<SyncingSceneItem>();

        public SyncedScene(SceneId sceneId, string name)
        {
            this.sceneId = sceneId;
            this.name = name;
        }
    }
}
