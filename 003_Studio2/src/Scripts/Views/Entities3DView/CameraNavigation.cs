/*
 * Moves the viewport camera in two ways: Update polls the keyboard for flying, and other code
 * calls the pan, free-look, orbit and zoom methods with pointer deltas. Keyboard and zoom input
 * both go through CalculateCameraTranslation, which scales a direction by the Shift boost or the
 * regular speed and then by frame time. Setters hold the flags that gate keyboard flying (enabled,
 * hovering the viewport, free look active) and a mirror flag that flips horizontal input. Each
 * movement ends by firing a ViewPortEvents change tagged with its operation type.
 * GetCameraTransform and SetCameraView save and restore position plus local Euler rotation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.Events;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class CameraNavigation : MonoBehaviour
    {
        #region Configuration Variables
        [Header("Movement Properties Configuration")]
        [SerializeField] private float regularCameraSpeed = 6;
        [SerializeField] private float rateOfChangeForFastCameraMovement = 25;
        [SerializeField] private float maximumFastCameraSpeed = 1000;
        [SerializeField] private float cameraSensitivity = 0.15f;
        [SerializeField] private float zoomSpeedClamp = 10f;

        [Header("Movement Default Values")]
        public const float DEFAULT_CAMERA_DISTANCE_FROM_TARGET = 5f;
        public const float DEFAULT_CAMERA_DISTANCE_FROM_TARGET_FACE = 1f;
        [SerializeField] private const float CAMERA_ORBIT_SPEED = 3.0f;
        [SerializeField] private const float CAMERA_PAN_SPEED = 0.15f;
        [SerializeField] private const float CAMERA_MOVEMENT_SPEED = 1f;
        #endregion

        #region Camera Variables
        /// <summary>
        /// Boost accumulator. It grows by frame time while Left Shift is held and decays otherwise,
        /// and it changes only on calls that compute a translation, not on every frame.
        /// </summary>
        private float _totalRun = 0.25f;
        private bool _isMirroredHorizontally;
        private bool _isCameraNavigationEnabled;
        /// <summary>
        /// Starts true so keyboard flying works before the first focus callback arrives.
        /// </summary>
        private bool _isApplicationInFocus = true;
        private bool _isHoveringViewport;
        /// <summary>
        /// Lets keyboard flying continue while the pointer is outside the viewport during free
        /// look.
        /// </summary>
        private bool _isActivelyInCameraFreeLook;
        #endregion

        /// <summary>
        /// Unity calls this when focus changes. While the app is unfocused, Update skips keyboard
        /// polling, so key state is not read in the background.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            _isApplicationInFocus = focus;
        }

        #region Camera Actions
        /// <summary>
        /// Guards run in order: the cheap flag checks, then the UI context block, then the
        /// text-field check. Because of the last check, fly keys typed into a focused input field
        /// never move the camera.
        /// </summary>
        private void Update()
        {
            if (!_isCameraNavigationEnabled || !_isApplicationInFocus)
            {
                return;
            }
            if(StudioUIManager.uiContextManager.BlockActionInStates(false, true, false, false))
            {
                return;
            }

            if (IsInputFieldInFocus())
            {
                return;
            }

            if(HasCameraMovementInCurrentFrame(out Vector3 cameraMovement))
            {
                CalculateCameraTranslation(ref cameraMovement);

                // With Space held, the movement is applied and then x and z are put back, so only
                // altitude changes. For example, W pressed while looking down still lowers the
                // camera, because local forward has a downward component.
                if (Input.GetKey(KeyCode.Space))
                {
                    Vector3 currentPosition = transform.position;
                    transform.Translate(cameraMovement);
                    //Restore x,z so only height i changed
                    currentPosition.y = transform.position.y;

                    transform.position = currentPosition;
                }
                else
                {
                    transform.Translate(cameraMovement);
                }
                // Fires only on frames with nonzero keyboard movement.
                ViewPortEvents.FireOnViewPortChangedEvent(CameraNavigationOperationType.KeyboardFly);
            }

        }

        private bool IsInputFieldInFocus()
        {
            // With nothing selected there is no field to test, and calling TryGetComponent on a
            // null object would throw.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return false;
            }
            return EventSystem.current.currentSelectedGameObject.TryGetComponent(out TMP_InputField inputField) && inputField.isFocused;
        }

        public void SetIsHoveringViewport(bool isHoveringViewport)
        {
            _isHoveringViewport = isHoveringViewport;
        }

        public void SetIsActivelyInCameraFreeLook(bool isActivelyInCameraFreeLook)
        {
            _isActivelyInCameraFreeLook = isActivelyInCameraFreeLook;
        }

        public void SetEnabled(bool isEnabled)
        {
            _isCameraNavigationEnabled = isEnabled;
        }

        public void SetHorizontallyMirrored(bool isMirroredHorizontally)
        {
            _isMirroredHorizontally = isMirroredHorizontally;
        }

        /// <summary>
        /// Multiplier applied to all horizontal input: pan x, free-look yaw, orbit yaw and the A/D
        /// keys.
        /// </summary>
        private int GetHorizontallyMirroredFactor()
        {
            return _isMirroredHorizontally ? -1 : 1;
        }

        public void PanCamera(Vector2 movementDelta)
        {
            // Example: delta.x = 10 at default sensitivity gives 10 × 0.15 × 0.15 = 0.225 units.
            // The negation below moves the camera opposite to the drag.
            Vector3 translationAmountOnRightAxis = transform.right * movementDelta.x * CAMERA_PAN_SPEED * cameraSensitivity * GetHorizontallyMirroredFactor();
            Vector3 translationAmountOnUpAxis = transform.up * movementDelta.y * CAMERA_PAN_SPEED * cameraSensitivity;

            //This is done to avoid the camera "spinning" during movement
            transform.Translate(-translationAmountOnRightAxis - translationAmountOnUpAxis, Space.World);

            ViewPortEvents.FireOnViewPortChangedEvent(CameraNavigationOperationType.Pan);
        }

        /// <summary>
        /// Pointer y drives pitch (inverted) and pointer x drives yaw. The result is written as
        /// absolute Euler angles built from the current ones. Example: delta (10, 4) at sensitivity
        /// 0.15 adds −0.6° pitch and +1.5° yaw.
        /// </summary>
        public void FreeLookCamera(Vector2 movementDelta)
        {
            //We cannot rotate directly on Y axis (or around the origin in general, due to gimbal lock)
            movementDelta = new Vector3(-movementDelta.y * cameraSensitivity, movementDelta.x * cameraSensitivity * GetHorizontallyMirroredFactor());

            //Get currentRotation
            Vector3 currentTransform = transform.eulerAngles;

            movementDelta = new Vector3(currentTransform.x + movementDelta.x, currentTransform.y + movementDelta.y);
            // Assigning from a two-component vector leaves z at 0, so any roll is cleared on every
            // free-look step.
            transform.eulerAngles = movementDelta;

            ViewPortEvents.FireOnViewPortChangedEvent(CameraNavigationOperationType.FreeLook);
        }

        /// <summary>
        /// Yaws around world up through the pivot, then pitches around the camera's right axis as
        /// it stands after the yaw. LookAt then re-aims at the pivot with world up, which removes
        /// roll drift. Example: delta.x = 10 yaws 10 × 3 × 0.15 = 4.5°.
        /// </summary>
        public void RotateCameraAroundPosition(Vector3 positionToRotateAround, Vector2 movementDelta)
        {
            transform.RotateAround(positionToRotateAround, UnityEngine.Vector3.up, movementDelta.x * CAMERA_ORBIT_SPEED * cameraSensitivity * GetHorizontallyMirroredFactor());
            transform.RotateAround(positionToRotateAround, transform.right, movementDelta.y * CAMERA_ORBIT_SPEED * cameraSensitivity);

            transform.LookAt(positionToRotateAround, Vector3.up);

            ViewPortEvents.FireOnViewPortChangedEvent(CameraNavigationOperationType.Orbit);
        }

        public CameraTransform GetCameraTransform()
        {
            // Rotation is stored as local Euler angles, the same form SetCameraView writes back.
            return new CameraTransform(transform.position, transform.localEulerAngles);
        }

        public void SetCameraView(CameraTransform view, bool useDefaultCameraOffset = false)
        {
            // Rotation must be set first, because the offset below reads transform.forward and
            // that must reflect the new facing.
            transform.localEulerAngles = view.Rotation;
            // With the offset, view.Position is treated as the target and the camera backs off 5
            // units along forward. GetCameraLookAtPosition then returns that same target.
            transform.position = useDefaultCameraOffset ? view.Position - (transform.forward * DEFAULT_CAMERA_DISTANCE_FROM_TARGET) : view.Position;

            // Keeps the stored fixed-view setting in step with the rotation just applied.
            StudioUIManager.config.FixedCameraView.Value = CameraTransformHelper.GetFixedCameraView(view.Rotation);
        }

        public Vector3 GetCameraLookAtPosition()
        {
            return transform.position + (transform.forward * DEFAULT_CAMERA_DISTANCE_FROM_TARGET);
        }

        public void ZoomCamera(float zoomDelta)
        {
            // The delta is clamped to ±10 and then scaled like keyboard input. Without Shift, one
            // call moves at most 10 × 6 × deltaTime along local forward.
            Vector3 cameraMovement = new Vector3(0, 0, Mathf.Clamp(zoomDelta, -zoomSpeedClamp, zoomSpeedClamp));

            CalculateCameraTranslation(ref cameraMovement);

            transform.Translate(cameraMovement);

            ViewPortEvents.FireOnViewPortChangedEvent(CameraNavigationOperationType.Zoom);
        }

        /// <summary>
        /// Turns a local direction into this frame's displacement. Without Shift, a unit direction
        /// at 0.016 s gives 1 × 6 × 0.016 ≈ 0.096 units. With Shift the factor is _totalRun × 25,
        /// with each axis capped at ±1000 before the frame-time multiply; for example, _totalRun 2
        /// gives 50, which is 0.8 units at 0.016 s.
        /// </summary>
        private void CalculateCameraTranslation(ref Vector3 cameraMovement)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                _totalRun += UnityEngine.Time.deltaTime;
                cameraMovement *= _totalRun * rateOfChangeForFastCameraMovement;
                cameraMovement.x = Mathf.Clamp(cameraMovement.x, -maximumFastCameraSpeed, maximumFastCameraSpeed);
                cameraMovement.y = Mathf.Clamp(cameraMovement.y, -maximumFastCameraSpeed, maximumFastCameraSpeed);
                cameraMovement.z = Mathf.Clamp(cameraMovement.z, -maximumFastCameraSpeed, maximumFastCameraSpeed);
            }
            else
            {
                // After Shift is released, the boost halves on each call but never drops below 1.
                // For example, 3 becomes 1.5 and then 1, so the next Shift press builds up from
                // about 1.
                _totalRun = Mathf.Clamp(_totalRun * 0.5f, 1f, 1000f);
                cameraMovement *= regularCameraSpeed;
            }

            cameraMovement *= UnityEngine.Time.deltaTime;
        }

        /// <summary>
        /// Returns false without reading keys unless the pointer is over the viewport or free look
        /// is active. Opposing keys cancel, so W+S alone yields zero and no event fires. The vector
        /// is local, since Translate applies it relative to the camera.
        /// </summary>
        private bool HasCameraMovementInCurrentFrame(out Vector3 cameraMovement)
        {
            cameraMovement = new();
            if (!_isHoveringViewport && !_isActivelyInCameraFreeLook)
            {
                return false;
            }

            if (Input.GetKey(KeyCode.W))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.forward);
            }
            if (Input.GetKey(KeyCode.S))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.back);
            }

            if (Input.GetKey(KeyCode.A))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.left * GetHorizontallyMirroredFactor());
            }

            if (Input.GetKey(KeyCode.D))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.right * GetHorizontallyMirroredFactor());
            }

            if (Input.GetKey(KeyCode.Q))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.down);
            }

            if (Input.GetKey(KeyCode.E))
            {
                cameraMovement += (CAMERA_MOVEMENT_SPEED * Vector3.up);
            }

            return cameraMovement != Vector3.zero;
        }
        #endregion
    }
}
