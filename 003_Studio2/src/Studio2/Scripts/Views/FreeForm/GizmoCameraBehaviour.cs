using UnityEngine;

namespace Studio2.Scripts.Views.FreeForm
{
    /// <summary>Marks the camera that renders the transform gizmo; TransformGizmoController finds it by this type.</summary>
    [RequireComponent(typeof(Camera))]
    public class GizmoCameraBehaviour : MonoBehaviour
    {
    }
}
