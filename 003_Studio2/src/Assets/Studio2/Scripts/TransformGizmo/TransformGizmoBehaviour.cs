/*
 * Turns pointer drags on gizmo handles into translate, rotate and scale amounts, raised as
 * UnityEvents tagged with the current action axis. SetTransformGizmoActionAxis picks the axis
 * before a drag. StartTransformDrag then builds a manipulation plane whose normal depends on that
 * axis. Each drag call casts the pointer onto that plane and reports the change since the previous
 * call. Init must run first, because plane building and ray casts read the camera it stores; the
 * axis flags and visibility are set from outside and announced through RaiseOnValueChanged.
 */
using Studio2.Scripts.Utilities;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Transform gizmo behaviour class handles the gizmo interactions. Handles calculations handling the gizmo
/// movements. 
/// Inherits SerializedPropertyBase. Please note, that when shared properties are changed in Unity, the OnValueChanged event gets raised.
/// </summary>
public class TransformGizmoBehaviour : SerializedPropertyBase
{
    /// <summary>
    /// Listeners get world-space deltas for translate and scale and a damped angle in degrees for
    /// rotate; start and end events pass the raw screen delta of the event.
    /// </summary>
    public GizmoHandledEvent gizmoTranslateEvent = new GizmoHandledEvent();
    public RotationGizmoHandledEvent gizmoRotateEvent = new RotationGizmoHandledEvent();
    public GizmoHandledEvent gizmoScaleEvent = new GizmoHandledEvent();
    public GizmoHandledEvent gizmoStartDragEvent = new GizmoHandledEvent();
    public GizmoHandledEvent gizmoEndDragEvent = new GizmoHandledEvent();

    [SerializeField]
    private GameObject _translateGizmo;

    [SerializeField]
    private GameObject _rotateGizmo;

    [SerializeField]
    private GameObject _scaleGizmo;

    /// <summary>
    /// Object that shows the current manipulation plane; it is moved and turned each time a plane
    /// is created.
    /// </summary>
    [SerializeField]
    private GameObject manipulationPlaneViz;

    /// <summary>
    /// The three dampen factors multiply the emitted amounts; translate uses its factor on every
    /// call, rotate on every call, scale only for SCALE_XYZ.
    /// </summary>
    [SerializeField]
    [Range(0, 1.0f)]
    private float dampenTranslateValue = 0.01f;

    [SerializeField]
    [Range(0, 1.0f)]
    private float dampenRotateValue = 0.4f;

    [SerializeField]
    [Range(0, 1.0f)]
    private float dampenScaleValue = 0.01f;

    /// <summary>
    /// True from StartTransformDrag until EndTransformDrag; Init resets it to false.
    /// </summary>
    public bool IsDragging { get; private set; }

    public bool ShowGizmos { get; private set; }

    public bool EnableXAxisTranslation { get; private set; } = true;

    public bool EnableYAxisTranslation { get; private set; } = true;

    public bool EnableZAxisTranslation { get; private set; } = true;

    /// <summary>
    /// The pair flags are derived, so a plane translation is enabled only when both of its single
    /// axes are enabled.
    /// </summary>
    public bool EnableXYAxisTranslation => EnableXAxisTranslation && EnableYAxisTranslation;

    public bool EnableYZAxisTranslation => EnableYAxisTranslation && EnableZAxisTranslation;

    public bool EnableZXAxisTranslation => EnableZAxisTranslation && EnableXAxisTranslation;

    private TransformGizmoActionAxis.TransformGizmoActionAxisEnum _actionAxisPerformed;

    private Camera _gizmoCamera;

    private Plane _manipulationPlane;
    
    /// <summary>
    /// Screen position of the previous drag call, used to find the last point on the plane; seeded
    /// with the press position when a drag starts.
    /// </summary>
    private Vector2 _lastFrameMousePosition;
    private Vector3 _startPosOnPlane;
    private Vector3 _lastPosOnPlane;
    private Vector3 _thisPosOnPlane;
    private Vector3 _deltaOnPlane;
    /// <summary>
    /// Ring tangent at the clicked point, written by CalculateMPNormalRotate and read by RotateDrag
    /// to find the turning direction.
    /// </summary>
    private Vector3 _tangentOnPlane;

    /// <summary>
    /// Gets the translate gizmo.
    /// </summary>
    /// <value>
    /// The translate gizmo.
    /// </value>
    public GameObject TranslateGizmo => _translateGizmo;

    /// <summary>
    /// Gets the rotate gizmo.
    /// </summary>
    /// <value>
    /// The rotate gizmo.
    /// </value>
    public GameObject RotateGizmo => _rotateGizmo;

    /// <summary>
    /// Gets the scale gizmo.
    /// </summary>
    /// <value>
    /// The scale gizmo.
    /// </value>
    public GameObject ScaleGizmo => _scaleGizmo;

    /// <summary>
    /// Initializes the behaviour with the gizmo camera reference.
    /// </summary>
    /// <param name="gizmoCamera">The gizmo camera.</param>
    public void Init(Camera gizmoCamera)
    {
        _gizmoCamera = gizmoCamera;
        // Passes the same camera to every GizmoHandleOccluder under this object, so they share one
        // view with the plane maths.
        foreach (var occluder in GetComponentsInChildren<GizmoHandleOccluder>())
        {
            occluder.Init(_gizmoCamera);
        }

        IsDragging = false;
    }

    /// <summary>
    /// Sets the type of the transform gizmo action axis.
    /// </summary>
    /// <param name="actionAxis">The action axis.</param>
    public void SetTransformGizmoActionAxis(TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
    {
        _actionAxisPerformed = actionAxis;
    }

    /// <summary>
    /// Gets the camera reference of the gizmo behaviour.
    /// </summary>
    /// <returns>Transform of the referenced camera</returns>
    public Transform GetCameraTransform()
    {
        // Needs Init to have run, since the camera field is only set there.
        return _gizmoCamera.transform;
    }

    /// <summary>
    /// Sets the values for displaying the respective gizmo parts.
    /// </summary>
    /// <param name="showGizmos">if set to <c>true</c> [show gizmos].</param>
    public void SetShowGizmos(bool showGizmos)
    {
        ShowGizmos = showGizmos;
        RaiseOnValueChanged();
    }

    /// <summary>
    /// Sets the transform gizmo types available for a selected object.
    /// </summary>
    /// <param name="positionTransform">Flag Parameter</param>
    public void SetAllowedTranslateAxes(UIEntityTransform positionTransform)
    {
        // Each enable flag reads one bit of AvailableAxes, so an entity allowing only x and z also
        // gets ZX enabled and XY and YZ disabled.
        EnableXAxisTranslation = positionTransform.AvailableAxes
            .HasFlag(EntityTypes.Enums.TransformAxis.x);
        EnableYAxisTranslation = positionTransform.AvailableAxes
            .HasFlag(EntityTypes.Enums.TransformAxis.y);
        EnableZAxisTranslation = positionTransform.AvailableAxes
            .HasFlag(EntityTypes.Enums.TransformAxis.z);

        RaiseOnValueChanged();
    }

    /// <summary>
    /// Calculates the mouse drag delta on the gizmo plane.
    /// </summary>
    /// <param name="pointerEventData">The event data.</param>
    /// <returns>Vector3 representation of the delta movement</returns>
    private Vector3 GetDeltaOnPlane(PointerEventData pointerEventData)
    {
        Vector2 screenPos = pointerEventData.position;
        Vector2 pressPos = pointerEventData.pressPosition;

        // All three points are cast before the fields are updated, so a missed cast falls back to
        // the previous call's point and gives a zero delta rather than a jump.
        Vector3 startPosOnPlane = GetPointOnPlane(pressPos);

        Vector3 lastPosOnPlane = GetPointOnPlane(_lastFrameMousePosition);
        Vector3 thisPosOnPlane = GetPointOnPlane(screenPos);

        _startPosOnPlane = startPosOnPlane;
        _lastPosOnPlane = lastPosOnPlane;
        _thisPosOnPlane = thisPosOnPlane;
        // Storing the screen position here makes the next call measure from this frame, so deltas
        // add up to the full drag without double counting.
        _lastFrameMousePosition = screenPos;

        return _thisPosOnPlane - _lastPosOnPlane;
    }

    private Vector3 GetPointOnPlane(Vector2 point)
    {
        Ray ray = _gizmoCamera.ScreenPointToRay(point);
        // Default result when the ray misses: Plane.Raycast returns false for a ray parallel to
        // the plane or one that hits it behind the camera.
        var result = _thisPosOnPlane;
        if (_manipulationPlane.Raycast(ray, out var distance))
        {
            result = ray.GetPoint(distance);
        }

        return result;
    }

    /// <summary>
    /// Handles mouse drag for translation
    /// </summary>
    /// <param name="bea">The bea.</param>
    public void TranslateDrag(BaseEventData bea)
    {
        // Throws InvalidCastException if the event is not a PointerEventData.
        PointerEventData eventData = (PointerEventData)bea;
        _deltaOnPlane = GetDeltaOnPlane(eventData);

        // The plane delta is scaled per call; for example a delta of (0.5, 0, 0) with the default
        // 0.01 gives (0.005, 0, 0).
        gizmoTranslateEvent.Invoke(_deltaOnPlane * dampenTranslateValue, _actionAxisPerformed);
    }

    /// <summary>
    /// Handles mouse drag for rotation
    /// </summary>
    /// <param name="bea">The bea.</param>
    public void RotateDrag(BaseEventData bea)
    {
        var eventData = (PointerEventData)bea;
        _deltaOnPlane = GetDeltaOnPlane(eventData);

        // Only the part of the drag along the ring tangent counts; tangentDot is +1 or -1 for the
        // direction, or 0 when the projection is zero.
        var projectedDelta = Vector3.Project(_deltaOnPlane, _tangentOnPlane);
        float tangentDot = Vector3.Dot(projectedDelta.normalized, _tangentOnPlane);
        // Arc length over the circumference π times localScale.x, times 360, gives degrees; with
        // scale 2 and a projected length of 0.5 that is 0.5·360/(2π) ≈ 28.6°, and the default
        // damping of 0.4 makes it about 11.5°.
        float deltaAngle = projectedDelta.magnitude * 360.0f / (Mathf.PI * transform.localScale.x) * tangentDot;

        gizmoRotateEvent.Invoke(deltaAngle * dampenRotateValue, _actionAxisPerformed);
    }

    private Vector2 GetDragDelta(PointerEventData eventData)
    {
        // Uses the name of the dragged object, compared case-insensitively, to choose the sign.
        string name = eventData.pointerDrag.name;
        bool invertedDrag =
            string.Equals(name, "scale_X", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "scale_Z", StringComparison.OrdinalIgnoreCase)
                ? true
                : false;

        // For handles named scale_X or scale_Z the screen delta is negated, so (3, -2) pixels
        // becomes (-3, 2).
        return invertedDrag ? -eventData.delta : eventData.delta;
    }

    /// <summary>
    /// Handles mouse drag for scaling
    /// </summary>
    /// <param name="bea">The bea.</param>
    public void ScaleDrag(BaseEventData bea)
    {
        PointerEventData eventData = (PointerEventData)bea;
        // Uniform scale works on screen pixels, with the Vector2 widened to a Vector3 with z = 0,
        // instead of the plane.
        if (_actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_XYZ)
        {
            gizmoScaleEvent.Invoke(
                GetDragDelta(eventData) * dampenScaleValue,
                _actionAxisPerformed
            );
        }
        else
        {
            _deltaOnPlane = GetDeltaOnPlane(eventData);
            // Single-axis scale sends the raw plane delta without dampenScaleValue.
            gizmoScaleEvent.Invoke(_deltaOnPlane, _actionAxisPerformed);
        }
    }

    /// <summary>
    /// This method is called when the whole transform gizmo is started to drag.
    /// </summary>
    /// <param name="bea"></param>
    public void StartTransformDrag(BaseEventData bea)
    {
        PointerEventData eventData = (PointerEventData)bea;

        // The plane must exist before the first cast below, and its normal depends on the axis
        // already set through SetTransformGizmoActionAxis.
        SetManipulationPlane(eventData.pointerPressRaycast.worldPosition);
        // Seeds the fallback point, so a missed cast on the first drag call reports no movement.
        _thisPosOnPlane = GetPointOnPlane(eventData.pressPosition);
        _lastFrameMousePosition = eventData.pressPosition;
        IsDragging = true;

        gizmoStartDragEvent.Invoke(eventData.delta, _actionAxisPerformed);
    }

    /// <summary>
    /// This method is called when the whole transform gizmo stopped being dragged.
    /// </summary>
    /// <param name="bea"></param>
    public void EndTransformDrag(BaseEventData bea)
    {
        PointerEventData eventData = (PointerEventData)bea;
        IsDragging = false;

        gizmoEndDragEvent.Invoke(eventData.delta, _actionAxisPerformed);
    }

    /// <summary>
    /// Sets the manipulation plane the drag is projected on, depending on the performed action axis.
    /// </summary>
    private void SetManipulationPlane(Vector3 worldPositionClicked)
    {
        // Translation and scale planes pass through the object's position; rotation planes pass
        // through the clicked point so the drag starts on the ring. TRANSLATE_XYZ takes the
        // two-axis branch, and every axis not listed, the scale axes, takes the last branch.
        Vector3 normal;

        if (_actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_X
            || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Y
            || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Z)
        {
            normal = CalculateMPNormalUniDirTranslate();
            CreateManipulationPlane(normal, transform.position);
        }
        else if (_actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XY
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XZ
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_YZ
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XYZ)
        {
            normal = CalculateMPNormalBiDirTranslate();
            CreateManipulationPlane(normal, transform.position);
        }
        else if (_actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_X
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Y
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Z
                 || _actionAxisPerformed == TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_XYZ)
        {
            normal = CalculateMPNormalRotate(worldPositionClicked);
            CreateManipulationPlane(normal, worldPositionClicked);
        }
        else
        {
            normal = CalculateMPNormalScale();
            CreateManipulationPlane(normal, transform.position);
        }
    }

    private Vector3 CalculateMPNormalUniDirTranslate()
    {
        // Picks the local axis the object may slide along.
        Vector3 tangent = Vector3.one;
        switch (_actionAxisPerformed)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_X:
                tangent = transform.right;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Y:
                tangent = transform.up;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Z:
                tangent = transform.forward;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XYZ:
                tangent = _gizmoCamera.transform.forward;
                break;
        }

        // (t × v) × t is the part of the object-to-camera vector v at right angles to the axis t,
        // so the plane contains the axis and faces the camera as directly as it can.
        Vector3 biNormal =
            Vector3.Cross(Vector3.Cross(tangent, _gizmoCamera.transform.position - transform.position), tangent);

        return biNormal.normalized;
    }

    private Vector3 CalculateMPNormalBiDirTranslate()
    {
        // A two-axis plane is the plane at right angles to the remaining local axis; for example
        // XY uses forward.
        Vector3 normal = Vector3.one;
        switch (_actionAxisPerformed)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XY:
                normal = transform.forward;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XZ:
                normal = transform.up;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_YZ:
                normal = transform.right;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XYZ:
                normal = _gizmoCamera.transform.forward;
                break;
        }

        // Flips the normal toward the camera side, so the normal always points at the viewer.
        if (Vector3.Dot(normal, _gizmoCamera.transform.position - transform.position) < 0)
        {
            normal = -normal;
        }

        return normal.normalized;
    }

    private Vector3 CalculateMPNormalRotate(Vector3 worldPositionClicked)
    {
        Vector3 normal = Vector3.one;
        switch (_actionAxisPerformed)
        {
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_X:
                normal = transform.right;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Y:
                normal = transform.up;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Z:
                normal = transform.forward;
                break;
            case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_XYZ:
                normal = _gizmoCamera.transform.forward;
                break;
        }

        // Crossing the ring axis with the centre-to-click vector gives the direction along the
        // ring at the clicked point.
        _tangentOnPlane = Vector3.Cross(normal, worldPositionClicked - transform.position).normalized;
        Vector3 biNormal = Vector3.Cross(_tangentOnPlane, _gizmoCamera.transform.position - worldPositionClicked)
            .normalized;

        // The result is at right angles to the tangent and leans toward the camera, so the tangent
        // lies in the plane and drags along it stay readable from the current view.
        Vector3 mpNormal = Vector3.Cross(_tangentOnPlane, biNormal).normalized;
        if (Vector3.Dot(mpNormal, _gizmoCamera.transform.position - transform.position) < 0)
        {
            mpNormal = -mpNormal;
        }

        return mpNormal;
    }

    private Vector3 CalculateMPNormalScale()
    {
        // Scale uses a plane through the object that faces the camera directly.
        return (_gizmoCamera.transform.position - transform.position).normalized;
    }

    private void CreateManipulationPlane(Vector3 inNormal, Vector3 inPoint)
    {
        _manipulationPlane = new Plane(inNormal, inPoint);

        // Unparenting keeps the shown plane where it was placed while the gizmo and its parent
        // move during the drag.
        manipulationPlaneViz.transform.SetParent(null);
        manipulationPlaneViz.transform.position = inPoint;
        // LookAt toward the point minus the normal turns the shown plane's forward axis away from
        // the camera side.
        manipulationPlaneViz.transform.LookAt(inPoint - _manipulationPlane.normal);
    }
}

/// <summary>
/// Gizmo event handler.
/// </summary>
[Serializable]
public class GizmoHandledEvent : UnityEvent<Vector3, TransformGizmoActionAxis.TransformGizmoActionAxisEnum>
{
}

/// <summary>
/// Rotation gizmo evet handler
/// </summary>
[Serializable]
public class RotationGizmoHandledEvent : UnityEvent<float, TransformGizmoActionAxis.TransformGizmoActionAxisEnum>
{
}
