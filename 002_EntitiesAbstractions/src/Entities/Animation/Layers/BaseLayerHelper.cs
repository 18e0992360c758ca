using System;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Constraints;
using Entities.Components.LiveInput;

namespace Entities.Animation.Layers {
    /// <summary>What a layer's action offers for locomotion (foot locks) and live input.</summary>
    public static class BaseLayerHelper {
        public static bool IsFootKinematicConstraintAvailable(this BaseLayer layer, out FootKinematicConstraint constraint) =>
            (constraint = layer.action?.GetFirstConstraintByType<FootKinematicConstraint>()) != null;

        /// <summary>The automatic foot-lock detector (a legacy one counts as well, being one).</summary>
        public static bool IsLocomotionConstraintAvailable(this BaseLayer layer, out LocomotionConstraint constraint) =>
            (constraint = layer.action?.GetFirstConstraintByType<LocomotionConstraint>()) != null;

        public static bool IsLocomotionLegacyConstraintAvailable(this BaseLayer layer, out LocomotionLegacyConstraint constraint) =>
            (constraint = layer.action?.GetFirstConstraintByType<LocomotionLegacyConstraint>()) != null;

        /// <summary>Foot locks can be had for recorded motion.</summary>
        public static bool IsLocomotionAvailable(this BaseLayer layer) => layer.action is TimeAction;

        public static bool IsLocomotionActive(this BaseLayer layer) =>
            layer.IsFootKinematicConstraintAvailable(out var constraint) && constraint.isConstraintActive;

        /// <summary>The left and right foot-lock curves, which the timeline shows and edits as segments.</summary>
        public static void GenerateLocomotionCurves(this BaseLayer layer, out IAnimationCurve leftCurve, out IAnimationCurve rightCurve) {
            if (!layer.IsFootKinematicConstraintAvailable(out var constraint))
                throw new InvalidOperationException($"Layer '{layer.FriendlyName}' has no foot locks.");
            leftCurve = constraint.leftFootLock;
            rightCurve = constraint.rightFootLock;
        }

        public static bool TryGetFirstLayerLiveInputComponent(this BaseLayer layer, out BaseLiveInputComponent component) =>
            (component = (layer.action as BaseLiveAction)?.GetLiveInputComponent<BaseLiveInputComponent>()) != null;
    }
}
