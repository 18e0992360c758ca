/*
 * Draws the Coil Pro's scene helpers: a floor disc for the capture space, an inner sphere that
 * warns when gloves come too close, and a line from the coil down to the floor. Initialize must
 * run first. It reads the ranges from the entity's CoilProComponent, spawns both prefabs and
 * subscribes to world property changes, so the floor disc follows the coil's local position. Each
 * frame, Update passes the nearest too-close glove distance to InnerCoilSphereLogic, whose
 * callbacks write the inner sphere's shader properties. LateUpdate draws the residual volume.
 */
using System;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Extensions;
using Entities.Helper.Enums;
using JetBrains.Annotations;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Views.Entities3DView;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    public class CoilProVisualization : MonoBehaviour
    {
        /// <summary>
        /// SetupEntityReference overwrites this with MinimumRange plus INNER_RANGE_EXTENDED_RADIUS,
        /// so the Inspector value is replaced during Initialize.
        /// </summary>
        [SerializeField, Range(0f, 2f)] private float innerRadiusShowLimit = 1.5f; // Maximum Allowed is 2.0f

        private const float INNER_RANGE_EXTENDED_RADIUS = 0.1f;
        private const float FADE_OFFSET = 0.05f;

        private const float CAPTURE_SPACE_ALPHA_VISIBLE = 0.3f;
        private const float CAPTURE_SPACE_ALPHA_HIDDEN = 0.0f;
        private const float CAPTURE_EFFECTIVE_SPACE_RATIO_OFFSET = -0.1f;
        private float _innerRadius;
        private float _outerRadius;
        /// <summary>
        /// The fraction of the outer ring's length used for the inner ring; SetupEntityReference
        /// derives it.
        /// </summary>
        private float _effectiveRadiusRatio;

        private VisualizedEntity _visualizedEntity;
        private EntityVisibilityState _coilProVisibilityState => _visualizedEntity.GetVisibilityState();

        private int _transformChangeId;
        private TransformComponent _coilTransformComponent;
        private CoilProComponent _coilComponent;
        /// <summary>
        /// When non-null this takes precedence over the component's IsCaptureSpaceVisible; null
        /// means follow the component.
        /// </summary>
        private bool? _isCaptureSpaceVisibleOverride = null;

        [CanBeNull] private readonly GameObject _lineRendererInnerHolder;
        [CanBeNull] private readonly GameObject _lineRendererOuterHolder;

        private Material _captureSpaceMaterial;
        private Material _innerRadiusMaterial;

        private Vector3 _positionOnFloor;
        /// <summary>
        /// Starts at -1 so the first UpdateFloorGradient call recomputes, unless the coil's height
        /// is exactly -1.
        /// </summary>
        private float _cachedOffsetHeight = -1f;
        private GameObject _captureSpaceGameobject;
        private InnerCoilSphereLogic _innerCoilSphereLogic;

        /// <summary>
        /// The gloves checked each frame for proximity; SetAffectedTransformComponents replaces the
        /// whole list.
        /// </summary>
        private readonly List<SmartglovesComponent> _smartglovesToEvaluate = new List<SmartglovesComponent>();
        private bool _isCoilConnected;

        public void Initialize(VisualizedEntity visualizedEntity, GameObject coilFloorGradientPrefab, GameObject coilInnerRadiusPrefab)
        {
            _visualizedEntity = visualizedEntity;
            // Must run before the prefab setup, because it fills _outerRadius for the disc scale
            // and creates _innerCoilSphereLogic.
            SetupEntityReference();

            // Spawned under the parent rather than under this object, then moved to the floor
            // point in world space.
            _captureSpaceGameobject = Instantiate(coilFloorGradientPrefab, transform.parent);
            // Scaled to the diameter, e.g. a MaximumRange of 4 gives a scale of 8 on each axis.
            _captureSpaceGameobject.transform.localScale = new Vector3(_outerRadius * 2f, _outerRadius * 2f, _outerRadius * 2f);
            _captureSpaceMaterial = _captureSpaceGameobject.GetComponent<Renderer>().material;
            // Renderer.material returns a per-renderer material instance, so shader changes here
            // affect only this coil.
            _innerRadiusMaterial = Instantiate(coilInnerRadiusPrefab, transform).GetComponent<Renderer>().material;
            _innerRadiusMaterial.SetColor("_Color", StudioColorManager.GetColor(UIColorTags.SignalInfoPrimary));
            _innerRadiusMaterial.SetColor("_ErrorColor", StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary));
            _innerRadiusMaterial.SetFloat("_IsSaturated", 0f);
            _innerRadiusMaterial.SetFloat("_IsEnabled", 0f);

            _heightIndicatorColor = StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);

            // Needs _captureSpaceGameobject and _captureSpaceMaterial, so it comes after the
            // prefab setup.
            UpdatePositionOnFloor();
            ClearCoilCaptureSpaceVisibilityOverride();
            // Called directly rather than through SetCoilConnectionStatus, whose equality check
            // would skip the initial disconnected state.
            ApplyCoilConnectedState();
        }

        private Color _heightIndicatorColor;

        private void Update()
        {
            if (_coilProVisibilityState.IsHidden())
            {
                return;
            }

            GizmoDrawer.DrawLine("coil_height_indicator_line", gameObject.transform.position, _positionOnFloor, 1.0f, _heightIndicatorColor);

            // With no connection or no gloves, the inner sphere gets no new distance this frame.
            if (_isCoilConnected && _smartglovesToEvaluate.Count > 0)
            {
                // Stays float.MaxValue when no available glove is too close, and that value is
                // what reaches the shader in that case.
                var minimumDistance = float.MaxValue;
                float currentDistance;
                foreach (var smartglove in _smartglovesToEvaluate)
                {
                    if (!smartglove.IsCoilProAvailable()) continue;

                    var isTooClose = smartglove.IsCoilProTooClose(out currentDistance);
                    if (isTooClose)
                    {
                        minimumDistance = Math.Min(minimumDistance, currentDistance);
                    }
                }

                _innerCoilSphereLogic.ApplyMinimumDistanceToShader(minimumDistance);
            }
        }

        private void LateUpdate()
        {
            // Residual volume drawing is suppressed during calibration and actor profile editing,
            // and until Initialize has found the component.
            if (_coilComponent == null || StudioUIManager.uiContextManager.isCalibrationInProgress.Value || StudioUIManager.uiContextManager.isActorProfileEditActive.Value)
            {
                return;
            }

            _coilComponent.DrawResidualVolume();
        }

        private void OnDestroy()
        {
            // Undoes the subscription made in SetupEntityReference.
            _visualizedEntity.Entity.world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;

            Destroy(_lineRendererInnerHolder);
            Destroy(_lineRendererOuterHolder);
            Destroy(_captureSpaceGameobject);
        }

        private void SetInnerSphereFadeCallback(float fade)
        {
            _innerRadiusMaterial.SetFloat("_distance", fade);
        }

        private void SetInnerSphereEnabledCallback(bool isEnabled)
        {
            _innerRadiusMaterial.SetFloat("_IsEnabled", isEnabled ? 1f : 0f);
        }

        private void SetInnerSphereSaturatedCallback(bool isSaturated)
        {
            _innerRadiusMaterial.SetFloat("_IsSaturated", isSaturated ? 1f : 0f);
        }

        public void SetAffectedTransformComponents(List<SmartglovesComponent> smartglovesComponents)
        {
            _smartglovesToEvaluate.Clear();
            _smartglovesToEvaluate.AddRange(smartglovesComponents);
        }

        public void ApplyCoilGradiantRangeVisibilityState()
        {
            _captureSpaceMaterial.SetFloat("_GradientAlpha", GetCoilCaptureSpaceVisibilityState() ? CAPTURE_SPACE_ALPHA_VISIBLE : CAPTURE_SPACE_ALPHA_HIDDEN);
        }

        public bool GetCoilCaptureSpaceVisibilityState()
        {
            // The override wins when set, e.g. an override of false hides the disc even if the
            // component says visible.
            return _isCaptureSpaceVisibleOverride ?? _coilComponent.IsCaptureSpaceVisible;
        }

        public void SetCoilCaptureSpaceVisibilityOverride(bool isVisible)
        {
            _isCaptureSpaceVisibleOverride = isVisible;
        }

        public void ClearCoilCaptureSpaceVisibilityOverride()
        {
            _isCaptureSpaceVisibleOverride = null;
        }

        public void ApplyCoilVisualizationVisibility()
        {
            if (_coilProVisibilityState.IsHidden())
            {
                _innerCoilSphereLogic.ForceHideInnerSphere();
            }
        }

        public void SetCoilConnectionStatus(bool isConnected)
        {
            // A repeated report of the same state does no material work.
            if (_isCoilConnected == isConnected) return;

            _isCoilConnected = isConnected;
            ApplyCoilConnectedState();
        }

        private void ApplyCoilConnectedState()
        {
            // The material changes are handed to AsyncThread.RunOnMainThread, since Unity objects
            // are touched on the main thread.
            AsyncThread.RunOnMainThread(() =>
            {
                var connectedColor = _isCoilConnected ? UIColorTags.CoilCaptureSpaceConnected : UIColorTags.CoilCaptureSpaceDisconnected;
                _captureSpaceMaterial.SetColor("_Color", StudioColorManager.GetColor(connectedColor));
                if (!_isCoilConnected)
                {
                    _innerCoilSphereLogic.ForceHideInnerSphere();
                }
            });
        }

        private void SetupEntityReference()
        {
            if (!_visualizedEntity.Entity.TryGetComponent(out _coilComponent))
            {
                throw new MissingReferenceException("Provided Coil Pro entity does not have a CoilProComponent");
            }

            _coilTransformComponent = _visualizedEntity.Entity.transform;

            var world = _visualizedEntity.Entity.world;
            // The returned id tags later change events for this component's localPosition;
            // World_OnComponentPropertyValueChanged compares events against it.
            _transformChangeId = world.RegisterComponentPropertyValueChange(_coilTransformComponent, "localPosition");
            world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;

            // Example: a SafeRange of 3 and a MaximumRange of 4 give 0.75 - 0.1 = 0.65; Clamp01
            // keeps the result between 0 and 1.
            _effectiveRadiusRatio = Mathf.Clamp01(_coilComponent.SafeRange / _coilComponent.MaximumRange + CAPTURE_EFFECTIVE_SPACE_RATIO_OFFSET);
            _outerRadius = _coilComponent.MaximumRange;
            _innerRadius = _coilComponent.MinimumRange;
            innerRadiusShowLimit = _innerRadius + INNER_RANGE_EXTENDED_RADIUS;
            // The sphere logic receives the three setter callbacks and drives the inner sphere's
            // shader through them.
            _innerCoilSphereLogic = new InnerCoilSphereLogic(_innerRadius, innerRadiusShowLimit, FADE_OFFSET,
                SetInnerSphereFadeCallback, SetInnerSphereEnabledCallback, SetInnerSphereSaturatedCallback);
        }

        private void UpdatePositionOnFloor()
        {
            // Entity coordinates are converted to Unity space, then flattened to y = 0 to give the
            // floor point under the coil.
            _positionOnFloor = global::Studio2.Scripts.Utilities.EntityHelper.ConvertToUnity(_coilTransformComponent.localPosition);
            _positionOnFloor.y = 0;
            _captureSpaceGameobject.transform.position = _positionOnFloor;

            UpdateFloorGradient();
        }

        private void UpdateFloorGradient()
        {
            // Skips the work when the height has not changed by more than EPSILON, because only
            // the height affects the rings.
            if (Math.Abs(_cachedOffsetHeight - _coilTransformComponent.position.Y) < Unity.Mathematics.math.EPSILON) return;

            _cachedOffsetHeight = _coilTransformComponent.position.Y;
            // The length shrinks as the coil rises: at height 0 it is 4.8, and at height 2.4 it is
            // sqrt(23.04 - 5.76), about 4.16.
            var capSpaceLength = Math.Sqrt(Math.Pow(4.8f, 2) - Math.Pow(_cachedOffsetHeight, 2));
            // Maps 0–4.8 linearly onto 0–0.5, so 4.8 becomes 0.5 and 4.16 becomes about 0.43.
            var mappedLength = Unity.Mathematics.math.remap(0f, 4.8f, 0f, 0.5f, (float)capSpaceLength);

            _captureSpaceMaterial.SetFloat("_Outer_Ring_Radius", mappedLength);

            // The inner ring is a fixed fraction of the outer one, e.g. 0.43 × 0.65 is about 0.28.
            var innerRingLength = mappedLength * _effectiveRadiusRatio;
            _captureSpaceMaterial.SetFloat("_Inner_Ring_Radius", innerRingLength);
        }

        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent e)
        {
            // Ignores changes to any other registered property.
            if (e.Key != _transformChangeId)
            {
                return;
            }

            UpdatePositionOnFloor();
        }
    }
}
