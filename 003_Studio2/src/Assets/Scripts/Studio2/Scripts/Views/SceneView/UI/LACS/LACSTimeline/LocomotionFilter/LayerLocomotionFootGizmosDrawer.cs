/*
 * Draws one foot-lock gizmo per foot of a biped in the scene view, placed from the gait analyzers
 * of a BipedGaitContainerComponent. DrawLocomotionFootGizmo asks GetFootLock for the lock state,
 * which picks the gizmo shape, and asks GetFootPosition for the spot, which GetLockedFootPosition
 * then sets to a snapped or fixed height. The legacy subclass keeps this placement but reads the
 * lock state from each foot's animatable path instead of the analyzers.
 */
using Entities.Animation;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Components.Locomotion;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter
{
    public class LayerLocomotionFootGizmosDrawer
    {
        /// <summary>
        /// Uniform scale applied to every axis of the gizmo, so each foot marker is drawn at 0.175
        /// of unit size.
        /// </summary>
        private const float GIZMO_SCALE_MULTIPLIER = .175f;

        private readonly BipedGaitFootAnalyzerComponent _leftFootAnalyzer;
        private readonly BipedGaitFootAnalyzerComponent _rightFootAnalyzer;

        /// <summary>
        /// Read from the scene presenter singleton on each access, so the snap settings follow
        /// whichever motion is active at draw time.
        /// </summary>
        private AnimationClip activeClip => ScenePresenter.instance.ActiveMotion;

        public LayerLocomotionFootGizmosDrawer(BipedGaitContainerComponent bipedGaitContainerComponent)
        {
            _leftFootAnalyzer = bipedGaitContainerComponent.LeftFootAnalyzer;
            _rightFootAnalyzer = bipedGaitContainerComponent.RightFootAnalyzer;
        }

        /// <summary>
        /// Combines two analyzer readings: X and Z come from the foot's center point and Y from its
        /// lowest point, so the marker sits under the middle of the foot at the height of its
        /// lowest point.
        /// </summary>
        private Vector3 GetFootPosition(bool isLeft)
        {
            var footLowestWorldPosition = isLeft
                ? _leftFootAnalyzer.LowestWorldPoint()
                : _rightFootAnalyzer.LowestWorldPoint();

            var footCenterLowestWorldPosition = isLeft
                ? _leftFootAnalyzer.FootCenterWorldPoint()
                : _rightFootAnalyzer.FootCenterWorldPoint();

            Vector3 footPosition = new Vector3(
                footCenterLowestWorldPosition.X,
                footLowestWorldPosition.Y,
                footCenterLowestWorldPosition.Z);

            return GetLockedFootPosition(isLeft, footPosition);
        }

        /// <summary>
        /// Virtual so a subclass can take the lock state from elsewhere; here it is the matching
        /// analyzer's isLocked flag.
        /// </summary>
        protected virtual bool GetFootLock(bool isLeft)
        {
            return isLeft ? _leftFootAnalyzer.isLocked : _rightFootAnalyzer.isLocked;
        }

        /// <summary>
        /// With snap space on, Y is rounded to the nearest snap multiple and then lowered slightly;
        /// for example Y 0.37 with snap 0.25 gives 0.37 / 0.25 = 1.48, rounded to 1, so 0.25, then
        /// 0.247 for the left foot. Otherwise the measured Y is discarded and replaced by a small
        /// fixed height.
        /// </summary>
        private Vector3 GetLockedFootPosition(bool isLeft, Vector3 footPosition)
        {
            var lockedFootPosition = footPosition;

            // Only changes Y value of the position.
            // Has Snap Space
            if (activeClip is ActorClip actorClip &&
                actorClip.TryGetIsSnapSpaceActive(out bool isSnapSpaceActive) &&
                isSnapSpaceActive &&
                actorClip.TryGetSnapSpaceValue(out float snapSpaceValue))
            {
                float snapSpaceMultiple = snapSpaceValue;
                lockedFootPosition.y = Mathf.Round(lockedFootPosition.y / snapSpaceMultiple) * snapSpaceMultiple;

                // Add a small offset for the foot lock
                lockedFootPosition.y -= isLeft ? 0.003f : 0.002f;
            }
            else
            {
                // Left and right get different fixed heights, 0.003 and 0.002, so the two markers
                // do not share the same Y in this branch.
                lockedFootPosition.y = isLeft ? 0.003f : 0.002f;
            }

            return lockedFootPosition;
        }

        public void DrawLocomotionFootGizmo(bool isLeftFoot, Color color)
        {
            var gizmoShape = GetFootLock(isLeftFoot)
                ? GizmoDrawer.Shape.FootLeft
                : GizmoDrawer.Shape.FootRight;
            // Euler angles of zero give the identity rotation, so gizmos are drawn unrotated.
            var rotation = Quaternion.Euler(Vector3.zero);
            var footPosition = GetFootPosition(isLeftFoot);

            // The id string differs by side, so each foot gets its own gizmo entry.
            GizmoDrawer.DrawGizmo("foot-lock-gizmo-" + (isLeftFoot ? "left" : "right"),
                footPosition, rotation, Vector3.one * GIZMO_SCALE_MULTIPLIER, color, gizmoShape);
        }
    }

    /// <summary>
    /// Reads the lock state from animatable paths while still placing gizmos with the analyzers
    /// passed to the base constructor.
    /// </summary>
    public class LayerLocomotionLegacyFootGizmosDrawer : LayerLocomotionFootGizmosDrawer
    {
        private AnimatablePath leftFootPath;
        private AnimatablePath rightFootPath;

        public LayerLocomotionLegacyFootGizmosDrawer(BipedGaitContainerComponent bipedGaitContainerComponent,
            AnimatablePath leftFootPath, AnimatablePath rightFootPath) : base(bipedGaitContainerComponent)
        {
            this.leftFootPath = leftFootPath;
            this.rightFootPath = rightFootPath;
        }

        /// <summary>
        /// The current value of each path's target property is cast to bool and used as that foot's
        /// lock flag.
        /// </summary>
        protected override bool GetFootLock(bool isLeft)
        {
            return isLeft
                ? (bool)leftFootPath.targetProperty.GetValue()
                : (bool)rightFootPath.targetProperty.GetValue();
        }
    }
}
