/*
 * Lets a parent item select or deselect one of its child items.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISceneOutlinerParentInstancer
    {
        void SelectChildItem(ISceneOutlinerItem childItem);

        void DeselectChildItem(ISceneOutlinerItem childItem);
    }
}
