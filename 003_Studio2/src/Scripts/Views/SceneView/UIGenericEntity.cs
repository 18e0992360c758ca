/*
 * Minimal outliner item for an entity with no specialised view, adding only asset metadata;
 * UpdateMetadata stores the value and raises the item's update notification.
 */
using Entities;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Utilities;


namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIGenericEntity : BaseSceneOutlinerItem, IHasMetadata
    {
        public SceneItemMetadata AssetMetadata { get; private set; }
        public UIGenericEntity(
            Entity entity
        ) : base(
            entity
        )
        {
        }

        public void UpdateMetadata(SceneItemMetadata metadata)
        {
            AssetMetadata = metadata;
            RaiseOnValueUpdated();
        }
    }
}
