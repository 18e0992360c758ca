/*
 * Scene element handler that also raises an event when an item's visibility changes.
 */
using System;
using Entities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IBaseEntityHandler : ISceneElementHandler
    {
        event EventHandler<IHasVisibilityState> onVisibilityChanged;
    }
}
