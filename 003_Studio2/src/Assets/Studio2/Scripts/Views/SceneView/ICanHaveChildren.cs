/*
 * Read-only flag saying whether the implementer may have children.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ICanHaveChildren
    {
        public bool CanHaveChildren { get; }
    }
}
