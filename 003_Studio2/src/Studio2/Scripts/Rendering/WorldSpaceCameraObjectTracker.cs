using Studio2.Scripts.Models.DataClasses;
using UnityEngine;

namespace Studio2.Scripts.Rendering
{
    /// <summary>
    /// Keeps the scene camera following an object in world space: the camera keeps the offset it had to the
    /// object when tracking started, and moves with the object every LateUpdate until tracking is cleared.
    /// </summary>
    public class WorldSpaceCameraObjectTracker
    {
        private Transform _camera;
        private Transform _trackedObject;
        private Vector3 _offset;
        private bool _isTrackingDisabled;

        public bool IsTrackingObject => _trackedObject != null;

        public void SetupCameraTracking(Transform cameraTransform, RequestCameraFollowArgs args)
        {
            GameObject objectToFollow = args?.GameObjectToFollow;
            if (cameraTransform == null || objectToFollow == null)
            {
                ClearTrackedObject();
                return;
            }

            _camera = cameraTransform;
            _trackedObject = objectToFollow.transform;
            _offset = _camera.position - _trackedObject.position;
        }

        public void ClearTrackedObject()
        {
            _trackedObject = null;
        }

        /// <summary>While disabled (e.g. during a calibration) the camera stays where it is; the target is kept.</summary>
        public void SetCameraTrackingDisabled(bool isDisabled)
        {
            _isTrackingDisabled = isDisabled;
            if (!isDisabled && IsTrackingObject)
                _offset = _camera.position - _trackedObject.position;
        }

        public void UpdateTracking()
        {
            if (_isTrackingDisabled || _trackedObject == null || _camera == null)
                return;

            _camera.position = _trackedObject.position + _offset;
        }
    }
}
