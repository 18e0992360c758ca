/*
 * Outliner item that can be retargeted to another retargetable item and reports that link.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IRetargetable : ISceneOutlinerItem
    {
        bool IsRetargeted { get; }

        IRetargetable RetargetedTo { get; }

        void SetRetargetedTo(IRetargetable item);
    }
}
