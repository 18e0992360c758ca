using UnityEngine;

namespace Studio2.Scripts.Rendering
{
    /// <summary>
    /// Drives a "pivot around" camera rig (outer pivot, inner pivot, camera): the outer pivot follows the tracked
    /// object and turns around the vertical axis, the inner pivot tilts, the camera sits at an offset inside.
    /// </summary>
    public class PivotCameraObjectTracker
    {
        private const float MAX_PITCH = 89f;

        private readonly Transform _outerPivot;
        private readonly Transform _innerPivot;
        private readonly Transform _camera;
        private readonly float _mouseSensitivity;
        private readonly float _cameraSensitivity;

        private Transform _trackedObject;
        private bool _isTracking = true;

        public Vector3 CurrentCameraPivotOuterContainerTransformation => _outerPivot.localEulerAngles;
        public Vector3 CurrentCameraPivotInnerContainerTransformation => _innerPivot.localEulerAngles;
        public Vector3 CurrentCameraPosition => _camera.localPosition;

        public PivotCameraObjectTracker(Transform outerPivot, Transform innerPivot, Transform camera, float mouseSensitivity, float cameraSensitivity)
        {
            _outerPivot = outerPivot;
            _innerPivot = innerPivot;
            _camera = camera;
            _mouseSensitivity = mouseSensitivity;
            _cameraSensitivity = cameraSensitivity;
        }

        public void SetupTrackedObject(GameObject objectToTrack)
        {
            _trackedObject = objectToTrack != null ? objectToTrack.transform : null;
            UpdateTracking();
        }

        public void SetTrackingState(bool isTracking)
        {
            _isTracking = isTracking;
        }

        public void UpdateTracking()
        {
            if (_isTracking && _trackedObject != null)
                _outerPivot.position = _trackedObject.position;
        }

        public void SetCameraPositioning(Vector3 outerPivotRotation, Vector3 innerPivotRotation, Vector3 cameraOffsetPosition)
        {
            _outerPivot.localEulerAngles = outerPivotRotation;
            _innerPivot.localEulerAngles = innerPivotRotation;
            _camera.localPosition = cameraOffsetPosition;
        }

        /// <summary>Turns the rig by a mouse movement: x around the vertical axis, y tilts (kept short of vertical).</summary>
        public void RotateCameraAroundPivot(Vector2 movementDelta)
        {
            float factor = _mouseSensitivity * _cameraSensitivity;
            Vector3 outer = _outerPivot.localEulerAngles;
            _outerPivot.localEulerAngles = new Vector3(outer.x, outer.y + movementDelta.x * factor, outer.z);

            Vector3 inner = _innerPivot.localEulerAngles;
            float pitch = (inner.x > 180f ? inner.x - 360f : inner.x) - movementDelta.y * factor;
            _innerPivot.localEulerAngles = new Vector3(Mathf.Clamp(pitch, -MAX_PITCH, MAX_PITCH), inner.y, inner.z);
        }
    }
}
