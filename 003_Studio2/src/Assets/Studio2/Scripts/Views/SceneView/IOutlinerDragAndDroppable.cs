/*
 * Reports whether an item sends or receives drag and drop, with a setup call for each role.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IOutlinerDragAndDroppable
    {
        bool IsDragAndDropSender { get; }
        bool IsDragAndDropReceiver { get; }
        void SetupDragAndDropSender();
        void SetupDragAndDropReceiver();
    }
}
