using System.Numerics;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes.Enums;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>Hands out the handles that edit an entity's transform through the scene's command stack. A live input's
    /// transform comes from its device and cannot be edited, except a Coil Pro's (which is placed by the user).</summary>
    public static class TransformHandleFactory
    {
        public static bool TryRequestTransformHandle(Entity entity, TransformType type, IStudioScene scene, out ITransformHandle handle, out string isUnavailableReason)
        {
            handle = null;
            isUnavailableReason = null;
            TransformComponent transform = entity?.transform;
            if (transform == null || scene == null)
                return false;
            if (entity.GetComponentInChildren<BaseLiveInputComponent>() is BaseLiveInputComponent input && input is not CoilProComponent)
            {
                isUnavailableReason = "The transform of a live input comes from its device";
                return false;
            }
            handle = type switch
            {
                TransformType.Position => new ChangeHandle<Vector3>(scene, () => transform.localPosition, transform.SetLocalPosition),
                TransformType.Rotation => new ChangeHandle<Vector3>(scene, () => transform.localRotationEuler, v => transform.localRotationEuler = v),
                _ => new ChangeHandle<Vector3>(scene, () => transform.localScale, transform.SetLocalScale),
            };
            return true;
        }
    }
}
