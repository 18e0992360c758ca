/*
 * How a secondary-selected item relates to the selection: none, parent or related.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public enum Relationship
    {
        None = 0,
        Parent = 1,
        Related = 2
    }
}
