/*
 * Outliner item that exposes its asset metadata and accepts a replacement metadata value.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IHasMetadata : ISceneOutlinerItem
    {
        public SceneItemMetadata AssetMetadata { get; }
        
        public void UpdateMetadata(SceneItemMetadata metadata);
    }
}
