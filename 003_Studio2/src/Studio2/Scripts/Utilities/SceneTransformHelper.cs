/*
 * Extension methods that attach, refresh and clear the position, rotation and scale handles of a
 * scene outliner item. Items that do not implement IHasTransformHandles are skipped with a false
 * result, so callers may pass any outliner item. TrySetTransformHandles installs UIEntityTransform
 * handles bound to the item's entity and scene; the update and clear calls act on whatever handles
 * the item's Transform holds.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using EntityTypes.Enums;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    /// <summary>
    /// Helpers for managing UIEntityTransform handles on a scene outliner item
    /// </summary>
    public static class SceneTransformHelper
    {
        public static bool TrySetTransformHandles(this ISceneOutlinerItem uiItem, IStudioScene scene)
        {
            if (uiItem is not IHasTransformHandles hasHandles)
            {
                return false;
            }

            // An item that has handles but no matching entity throws instead of returning false,
            // so this failure is kept apart from the unsupported-item case.
            if (!ScenePresenter.instance.TryGetEntityFromSceneItem(hasHandles, out var entity))
            {
                throw new System.NullReferenceException($"Could not get entity for {hasHandles.Name} ({hasHandles.ItemType})");
            }
            hasHandles.Transform.SetHandle(TransformType.POSITION, new UIEntityTransform(TransformType.POSITION, entity, scene));
            hasHandles.Transform.SetHandle(TransformType.ROTATION, new UIEntityTransform(TransformType.ROTATION, entity, scene));
            hasHandles.Transform.SetHandle(TransformType.SCALE, new UIEntityTransform(TransformType.SCALE, entity, scene));

            return true;
        }

        public static bool TryUpdateTransformHandles(this ISceneOutlinerItem uiItem)
        {
            if (uiItem is not IHasTransformHandles hasHandles)
            {
                return false;
            }

            hasHandles.Transform.OnTransformValuesUpdated();
            return true;
        }

        public static bool TryClearTransformHandles(this ISceneOutlinerItem uiItem)
        {
            if (uiItem is not IHasTransformHandles hasHandles)
            {
                return false;
            }

            hasHandles.Transform.ClearAll();
            return true;
        }
    }
}
