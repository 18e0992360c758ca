/*
 * Holds the position, rotation and scale handles for an outliner item in a dictionary keyed by
 * transform type, with the three properties as shortcuts into it. SetHandle swaps in a new handle
 * and announces which type changed, while OnTransformValuesUpdated lets callers announce edits to
 * the existing handles' values. ClearAll clears the values but keeps the same handles.
 */
using System;
using System.Collections.Generic;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
	public class UITransform
	{
		public UIEntityTransform Position => TransformHandles[TransformType.Position];
        public UIEntityTransform Rotation => TransformHandles[TransformType.Rotation];
        public UIEntityTransform Scale => TransformHandles[TransformType.Scale];

        public readonly Dictionary<TransformType, UIEntityTransform> TransformHandles = new()
        {
            { TransformType.Position, new UIEntityTransform() },
            { TransformType.Rotation, new UIEntityTransform() },
            { TransformType.Scale, new UIEntityTransform() }
        };

        public event EventHandler onTransformValuesUpdated;
        public event EventHandler<TransformType> onTransformHandleSet;

        public void SetHandle(TransformType type, UIEntityTransform handle)
        {
            // An equal handle returns early without raising onTransformHandleSet; the type must be
            // one of the three keys, or the lookup throws.
            if (TransformHandles[type].Equals(handle))
            {
                return;
            }

            TransformHandles[type] = handle;
            onTransformHandleSet?.Invoke(this, type);
        }

        public void OnTransformValuesUpdated()
        {
            onTransformValuesUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void ClearAll()
        {
            Position.ClearAllValues();
            Rotation.ClearAllValues();
            Scale.ClearAllValues();
        }
    }
}
