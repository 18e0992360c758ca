/*
 * Single flag telling whether the item offers a context menu.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IOutlinerHasContextMenu
    {
        bool HasContextMenu { get; }
    }
}
