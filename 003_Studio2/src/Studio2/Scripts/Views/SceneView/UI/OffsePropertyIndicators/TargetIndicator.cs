/*
 * Places a UI marker over an actor's centre of mass inside the 3D viewport. When the actor is
 * outside the viewport, it pins the marker to the viewport edge and rotates an arrow toward the
 * actor. InitialiseTargetIndicator stores the camera, canvas and viewport rects and computes the
 * viewport borders. UpdateTargetIndicator, which the owner calls every frame, projects the target
 * and compares it with those cached borders. Viewport resizes and user scale changes recompute the
 * borders, one frame later where the layout lags. Marker and arrow state reach bound UI through
 * RaiseOnValueChanged.
 */
using System.Collections;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Entities.Components;
using Serilog;
using Studio2.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Logger = Entities.Abstractions.Helper.Logger;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.OffsetTargetIndicators
{
    public class TargetIndicator : SerializedPropertyBase
    {
        public bool IsTargetIndicatorVisible { get; private set; }
        public bool IsOffScreenTargetIndicatorVisible { get; private set; }

        [SerializeField] private RectTransform rectTransform;

        [SerializeField] private Image offScreenTargetIndicator;

        private Vector3 _target;
        private Camera mainCamera;

        private RectTransform viewArea3DContainer;
        private RectTransform mainCanvasRect;

        private float outOfSightOffset;
        /// <summary>
        /// Screen-space limits of the viewport: its centre plus or minus half its size times the
        /// canvas scale.
        /// </summary>
        private float right3DWindowBorder, top3DWindowBorder, left3DWindowBorder, bottom3DWindowBorder;

        private NewtonComponent newtonComponent;
        private ActorProfileComponent actorProfileComponent;

        private Vector3 viewArea3dPosition;
        /// <summary>
        /// Width and height are in canvas units read from the rect; mainCanvasScale converts them
        /// to screen pixels.
        /// </summary>
        private float viewArea3dWidth, viewArea3dHeight, mainCanvasScale;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<TargetIndicator>().WithUnityContext(this);
            // Subscribed here and removed in OnDestroy. Viewport size and user scale both change
            // the borders cached by UpdateViewportValues.
            StudioUIManager.onResizing3dViewport += StudioUIManager_onResizingAnyUiPanel;
            StudioUIManager.onSaveActorProfile += StudioUIManager_onSaveActorProfile;
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.onValueChanged += UserScale_onValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.onResizing3dViewport -= StudioUIManager_onResizingAnyUiPanel;
            StudioUIManager.onSaveActorProfile -= StudioUIManager_onSaveActorProfile;
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.onValueChanged -= UserScale_onValueChanged;
        }

        private void StudioUIManager_onResizingAnyUiPanel(object sender, bool isCollapsed)
        {
            // A hidden indicator skips the recalculation; InitialiseTargetIndicator recomputes the
            // values anyway when it next shows one.
            if (!IsTargetIndicatorVisible) return;

            if (isCollapsed)
            {
                //In 3dViewArea is collapsed, the Posisiton data gets update 1 frame late. Hence we need to start a coroutine.
                StartCoroutine(UpdateViewportValuesCoroutine());
                return;
            }

            UpdateViewportValues();
        }

        private void UserScale_onValueChanged(object sender, float e)
        {
            if (!IsTargetIndicatorVisible) { return; }
            // Give one frame delay to ensure the values are updated correctly.
            StartCoroutine(UpdateViewportValuesCoroutine());
        }

        private void StudioUIManager_onSaveActorProfile(object sender, System.EventArgs e)
        {
            // Only an actor that had a profile at initialisation gets its colour refreshed.
            if (actorProfileComponent != null)
            {
                offScreenTargetIndicator.color = EntityHelper.ConvertToUnity(actorProfileComponent.color);
            }
        }

        public void InitialiseTargetIndicator(Entities.Entity entity, Camera mainCamera, RectTransform mainCanvasRect,
            RectTransform RectToCalculate, float oosOffset)
        {
            // Components are looked up on the entity's root, so any entity under an actor resolves
            // to that same actor.
            actorProfileComponent = entity.root.GetComponent<ActorProfileComponent>();
            newtonComponent = entity.root.GetComponent<NewtonComponent>();

            if (newtonComponent == null)
            {
                // Without a NewtonComponent there is no centre of mass to follow, so the indicator
                // hides and keeps the camera and rects it held before.
                _logger.Error("NewtonComponent is null - cannot initialize target indicator");
                UpdateVisibility(false);
                return;
            }

            _target = EntityHelper.ConvertToUnity(newtonComponent.GetCenterOfMass());
            if (actorProfileComponent != null)
                offScreenTargetIndicator.color = EntityHelper.ConvertToUnity(actorProfileComponent.color);
            this.mainCamera = mainCamera;
            this.mainCanvasRect = mainCanvasRect;
            viewArea3DContainer = RectToCalculate;
            outOfSightOffset = oosOffset;

            // Runs after the rects are stored, because UpdateViewportValues returns early while
            // viewArea3DContainer is null.
            UpdateViewportValues();
        }


        public void UpdateVisibility(bool visibility)
        {
            IsTargetIndicatorVisible = visibility;
            RaiseOnValueChanged();
        }


        /// <summary>
        /// Updates the position of the target indicator based on the target's position relative to the mainCamera.
        /// If the target is outside the visible area, the indicator is positioned at the edge of the viewport.
        /// </summary>
        public void UpdateTargetIndicator()
        {
            // The target is re-read on each call so the marker follows a moving actor; with no
            // NewtonComponent the last position stays.
            if (newtonComponent != null)
                _target = EntityHelper.ConvertToUnity(newtonComponent.GetCenterOfMass());

            // The result is in screen pixels, with z as the distance in front of the camera, so a
            // negative z means the target is behind it.
            Vector3 _indicatorPosition = mainCamera.WorldToScreenPoint(_target);

            //If the target is within the visible area, position the indicator at the target position.
            if (_indicatorPosition.z >= 0 && _indicatorPosition.x <= right3DWindowBorder &&
                _indicatorPosition.y <= top3DWindowBorder && _indicatorPosition.x >= left3DWindowBorder &&
                _indicatorPosition.y >= bottom3DWindowBorder)
            {
                _indicatorPosition.z = 0; // Ensure the indicator is viewable.
                UpdateIndicatorGameObject(false, _indicatorPosition);
                return;
            }


            //If the target is outside the visible area, position the indicator at the edge of the viewport.
            if (_indicatorPosition.z >= 0)
            {
                UpdateIndicatorGameObject(true, _indicatorPosition);
                return;
            }


            // For example, with the viewport centre at (800, 450), a projection of (700, 400)
            // becomes (900, 500), which is then clamped to the edge.
            _indicatorPosition = 2f * viewArea3dPosition - _indicatorPosition; // Mirror the position around the viewport centre to show the indicator on the opposite direction.
            UpdateIndicatorGameObject(true, _indicatorPosition);
            return;
        }


        /// <summary>
        /// This function calculates the position of the indicator when the target is out of range.
        /// The indicator is positioned at the edge of the viewport.
        /// </summary>
        /// <param name="indicatorPosition"></param>
        /// <returns></returns>
        private Vector3 OutOfRangeindicatorPosition(Vector3 indicatorPosition)
        {
            // Depth is dropped and the point is taken relative to the viewport centre, so the edge
            // math works in two dimensions around the origin.
            indicatorPosition.z = 0;
            Vector3 _center = viewArea3dPosition;
            indicatorPosition -= _center;

            float deltaX = viewArea3dWidth / 2 - outOfSightOffset;
            float deltaY = viewArea3dHeight / 2 - outOfSightOffset;

            // Each ratio says how far along the line from the centre that edge lies, and the
            // smaller one is reached first. Example: with half sizes minus the offset of 480 and
            // 280 and a relative point (1000, 200), 0.48 is less than 1.4, so the left or right
            // edge is hit. A zero x gives an infinite ratio and falls to the other branch.
            if ((deltaX / Mathf.Abs(indicatorPosition.x)) < (deltaY / Mathf.Abs(indicatorPosition.y)))
            {
                // Continuing the example at canvas scale 1: the angle from right is about 11.3
                // degrees, x becomes 480 and y becomes tan(11.3) times 480, about 96. That gives
                // (1280, 546) after the centre is added back.
                float angle = Vector3.SignedAngle(Vector3.right, indicatorPosition, Vector3.forward);
                indicatorPosition.x = Mathf.Sign(indicatorPosition.x) *
                                      (viewArea3dWidth * 0.5f - outOfSightOffset) * mainCanvasScale;
                indicatorPosition.y = Mathf.Tan(Mathf.Deg2Rad * angle) * indicatorPosition.x;
            }
            else
            {
                // Top or bottom edge: for the relative point (100, 500) the signed angle from up
                // is about -11.3 degrees, y becomes 280, and x becomes minus tan(-11.3) times 280,
                // about 56. The minus sign is needed because a positive angle about forward turns
                // up toward negative x.
                float angle = Vector3.SignedAngle(Vector3.up, indicatorPosition, Vector3.forward);
                indicatorPosition.y = Mathf.Sign(indicatorPosition.y) *
                                      (viewArea3dHeight / 2 - outOfSightOffset) * mainCanvasScale;
                indicatorPosition.x = -Mathf.Tan(Mathf.Deg2Rad * angle) * indicatorPosition.y;
            }

            indicatorPosition += _center;
            return indicatorPosition;
        }


        private void UpdateIndicatorGameObject(bool isOutsideViewport, Vector3 indicatorPosition)
        {
            if (isOutsideViewport)
            {
                // The clamped position replaces the projected one, so both the marker position and
                // the arrow rotation use the edge point.
                indicatorPosition = OutOfRangeindicatorPosition(indicatorPosition);

                UpdateOffscreenIndicatorVisibility(true);
                offScreenTargetIndicator.rectTransform.rotation =
                    Quaternion.Euler(GetIndicatorRotation(indicatorPosition));
            }
            else
            {
                UpdateOffscreenIndicatorVisibility(false);
            }

            // Position is set in both cases; only the arrow's visibility and rotation depend on
            // the viewport test.
            rectTransform.position = indicatorPosition;
        }

        private Vector3 GetIndicatorRotation(Vector3 indicatorPosition)
        {
            Vector3 center = viewArea3dPosition;
            // Turns the arrow's up direction toward the line from the viewport centre to the edge
            // point; for an offset of (56, 280), right of and above the centre, the angle is about
            // -11.3 degrees.
            float angle = Vector3.SignedAngle(Vector3.up, indicatorPosition - center, Vector3.forward);
            Vector3 rotation = new Vector3(0, 0, angle);
            return rotation;
        }

        private IEnumerator UpdateViewportValuesCoroutine()
        {
            yield return null; // Wait until the next frame
            UpdateViewportValues();
        }

        /// <summary>
        /// This function updates the viewport values for x,y,z boundaries on which the indicators are to be clamped.
        /// </summary>
        private void UpdateViewportValues()
        {
            // Returns early before InitialiseTargetIndicator has stored the viewport container.
            if (viewArea3DContainer == null) return;

            viewArea3dPosition = viewArea3DContainer.transform.position;
            viewArea3dWidth = viewArea3DContainer.rect.width;
            viewArea3dHeight = viewArea3DContainer.rect.height;
            // Only the x scale is read, so one factor converts both width and height.
            mainCanvasScale = mainCanvasRect.localScale.x;

            right3DWindowBorder = viewArea3dPosition.x + viewArea3dWidth / 2 * mainCanvasScale;
            top3DWindowBorder = viewArea3dPosition.y + viewArea3dHeight / 2 * mainCanvasScale;
            left3DWindowBorder = viewArea3dPosition.x - viewArea3dWidth / 2 * mainCanvasScale;
            bottom3DWindowBorder = viewArea3dPosition.y - viewArea3dHeight / 2 * mainCanvasScale;
        }

        private void UpdateOffscreenIndicatorVisibility(bool visibility)
        {
            IsOffScreenTargetIndicatorVisible = visibility;
            RaiseOnValueChanged();
        }
    }
}
