using System;
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components.Animation;
using EntitiesUserFunctions.Commands;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    /// <summary>The actor filters (LACS) of a clip's body layer as scene edits, each one undoable change on the scene's
    /// command stack.</summary>
    public static class StudioSceneFilterExtensions
    {
        /// <summary>Turns the body layer's constraint of a type on or off (treadmill, toe bend, foot locks...).</summary>
        public static void SetActiveConstraint(this IStudioScene scene, IActorClip clip, bool active, Type type) =>
            scene.Do(new SetActiveConstraintCommand(clip, type, active));

        /// <summary>Gives a layer a treadmill constraint on the actor's root (that of its foot locks, else its main target).</summary>
        public static void AddTreadmillConstraint(this IStudioScene scene, BaseLayer layer)
        {
            Guid rootGuid = layer.IsFootKinematicConstraintAvailable(out var footLocks) ? footLocks.rootGuid
                : layer.TryGetMainTargetEntityComponent(out AnimatableComponent animatable) ? animatable.entity.root.guid
                : throw new InvalidOperationException($"Layer '{layer.FriendlyName}' has no actor to keep on a treadmill.");
            layer.action.constraints.Add(new TreadmillConstraint(rootGuid));
        }

        /// <summary>Elevation tracking on or off: feet plant on steps of the step height, not only on the floor.</summary>
        public static void SetActiveSnapSpacing(this IStudioScene scene, IActorClip clip, bool active)
        {
            LocomotionConstraint detector = GetLocomotionDetector(clip);
            scene.Do(new ValueChangeCommand<bool>(v => detector.isSnapSpaceActive = v, detector.isSnapSpaceActive, active));
        }

        /// <summary>A handle for the step height of elevation tracking; null when the clip has no foot-lock detector.</summary>
        public static IFloatChangeHandle RequestHandleForStepHeightChange(this IStudioScene scene, IActorClip clip)
        {
            LocomotionConstraint detector = clip.GetBodyLayer()?.action?.GetFirstConstraintByType<LocomotionConstraint>();
            return detector == null ? null : new ChangeHandle<float>(scene, () => detector.snapSpaceValue, v => detector.snapSpaceValue = v);
        }

        /// <summary>The knee-pop filter: clips hold no knee-pop data, so it is never offered and a request is refused.</summary>
        public static void SetKneePopFilterState(this IStudioScene scene, IActorClip clip, bool enabled) =>
            throw new InvalidOperationException("The clip has no knee-pop filter.");

        /// <summary>Foot locks found by the legacy detector or the current one; the detector's settings carry over.</summary>
        public static void SetLegacyLocomotionEngine(this IStudioScene scene, IActorClip clip, bool useLegacyEngine)
        {
            LocomotionConstraint detector = GetLocomotionDetector(clip);
            if (detector is LocomotionLegacyConstraint == useLegacyEngine)
                return;
            LocomotionConstraint replacement = useLegacyEngine ? new LocomotionLegacyConstraint() : new LocomotionConstraint();
            replacement.heightThreshold = detector.heightThreshold;
            replacement.speedThreshold = detector.speedThreshold;
            replacement.isSnapSpaceActive = detector.isSnapSpaceActive;
            replacement.snapSpaceValue = detector.snapSpaceValue;
            replacement.isConstraintActive = detector.isConstraintActive;
            BaseLayer layer = clip.GetBodyLayer();
            scene.Do(new ValueChangeCommand<LocomotionConstraint>(v =>
            {
                var constraints = layer.action.constraints;
                constraints[constraints.IndexOf(constraints.Find(c => c is LocomotionConstraint))] = v;
                layer.RequestChange(layer.range);
            }, detector, replacement));
        }

        private static LocomotionConstraint GetLocomotionDetector(IActorClip clip) =>
            clip.GetBodyLayer()?.action?.GetFirstConstraintByType<LocomotionConstraint>()
            ?? throw new InvalidOperationException("The clip's body layer has no foot-lock detector.");
    }
}
