/*
 * Outliner item with a settable visibility state, plus a separate boolean visible flag.
 */
using Entities.Helper.Enums;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IHasVisibilityState : ISceneOutlinerItem
    {
        public EntityVisibilityState VisibilityState { get; }
        
        public bool IsVisible { get; }

        public void  SetVisibilityState(EntityVisibilityState visibilityState);

    }
}
