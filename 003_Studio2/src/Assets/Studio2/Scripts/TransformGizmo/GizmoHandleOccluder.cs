using UnityEngine;

/// <summary>
/// Hides a gizmo handle (its renderers and colliders) while the gizmo camera looks along the handle's axis:
/// seen end-on the handle cannot be dragged along that axis reliably.
/// </summary>
public class GizmoHandleOccluder : MonoBehaviour
{
    [SerializeField]
    private Vector3 _localAxis = Vector3.up;

    [SerializeField]
    [Range(0, 90f)]
    private float _hideWithinDegrees = 8f;

    private Camera _gizmoCamera;

    public bool IsOccluded { get; private set; }

    public void Init(Camera gizmoCamera)
    {
        _gizmoCamera = gizmoCamera;
        UpdateOcclusion();
    }

    private void LateUpdate()
    {
        UpdateOcclusion();
    }

    private void UpdateOcclusion()
    {
        if (_gizmoCamera == null)
            return;

        Vector3 toCamera = (_gizmoCamera.transform.position - transform.position).normalized;
        Vector3 axis = (transform.rotation * _localAxis).normalized;
        float alignment = Mathf.Abs(Vector3.Dot(axis, toCamera));
        bool occluded = alignment > (float)System.Math.Cos(_hideWithinDegrees * Mathf.Deg2Rad);
        if (occluded == IsOccluded)
            return;

        IsOccluded = occluded;
        foreach (var handleRenderer in GetComponentsInChildren<Renderer>())
            handleRenderer.enabled = !occluded;
        foreach (var handleCollider in GetComponentsInChildren<Collider>())
            handleCollider.enabled = !occluded;
    }
}
