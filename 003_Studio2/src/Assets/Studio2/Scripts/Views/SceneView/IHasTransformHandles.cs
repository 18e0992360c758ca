/*
 * Outliner item that exposes a transform for handles to act on.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IHasTransformHandles : ISceneOutlinerItem
    {
        public UITransform Transform { get; }
    }
}
