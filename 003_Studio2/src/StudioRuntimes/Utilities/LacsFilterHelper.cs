/*
 * Answers availability and state queries about an actor clip's filters by inspecting its layers'
 * actions and constraints, and turns change requests into scene calls or undoable commands. The
 * body-constraint setters check availability first; when the constraint is missing they only log a
 * warning. GetLocomotionData gathers the locomotion, elevation and pose-stabilisation flags into
 * one LocomotionFilterData.
 */
using System;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Persistence;
using Serilog;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes.Utilities
{
    /// <summary>The actor filters (LACS) of an actor clip: which it offers, their state, and requests to change them.
    /// Body filters live on the body layer's action (foot locks, treadmill, toe bend, elevation tracking); hand
    /// filters need glove layers; pose stabilisation is the Coil Pro live action's. Clips hold no auto-drift-fix,
    /// knee-pop or tracker-snap data, so those are never offered and requests for them are refused.</summary>
    public static class LacsFilterHelper
    {
        /// <summary>
        /// A null clip has no filters.
        /// </summary>
        public static bool HasBodyFilters(IActorClip clip) => clip?.GetBodyLayer() != null;

        /// <summary>
        /// Hand filters need only one of the two hand layers.
        /// </summary>
        public static bool HasHandsFilters(IActorClip clip) => clip != null && (clip.GetLeftHandLayer() ?? clip.GetRightHandLayer()) != null;

        public static bool HasFaceFilters(IActorClip clip) => clip != null && clip.HasFaceLayer();

        /// <summary>A clip of live input (the actor's paired devices), not a recorded one.</summary>
        public static bool IsLiveClip(IActorClip clip) =>
            clip != null && (clip.GetBodyLayer() ?? clip.GetLeftHandLayer() ?? clip.GetRightHandLayer() ?? clip.GetFaceLayer())?.action is BaseLiveAction;

        /// <summary>
        /// Goes straight to the scene with FootKinematicConstraint, without the availability check
        /// that SetBodyConstraint makes.
        /// </summary>
        public static void RequestSetLocomotionFilter(IStudioScene scene, IActorClip clip, bool enable) =>
            scene.SetActiveConstraint(clip, enable, typeof(FootKinematicConstraint));

        public static void RequestSetLegacyLocomotionEngine(IStudioScene scene, IActorClip clip, bool useLegacyEngine) =>
            scene.SetLegacyLocomotionEngine(clip, useLegacyEngine);

        /// <summary>
        /// Throws on every call, whatever the arguments, so callers must not offer this control.
        /// </summary>
        public static void RequestSetAutoDriftFix(IStudioScene scene, IActorClip clip, bool autoDriftFix) =>
            throw new InvalidOperationException("The clip has no auto drift fix.");

        /// <summary>
        /// Throws on every call in the same way.
        /// </summary>
        public static void RequestSetTrackerSnapDistance(IStudioScene scene, IActorClip clip, float trackerSnapDistance) =>
            throw new InvalidOperationException("The clip has no tracker snap distance.");

        public static void SetTreadmillConstraint(IStudioScene scene, IActorClip clip, bool enable, ILogger logger) =>
            SetBodyConstraint<TreadmillConstraint>(scene, clip, enable, logger);

        public static void SetToeBendConstraint(IStudioScene scene, IActorClip clip, bool enable, ILogger logger) =>
            SetBodyConstraint<ToeBendConstraint>(scene, clip, enable, logger);

        public static void SetCoilProPoseStabilization(IStudioScene scene, IActorClip clip, bool enable, ILogger logger)
        {
            // The scene's world supplies the shared pose-stabilisation constraint. A clip that is
            // not live, or has no qualifying glove, gets a warning and no change.
            SmartglovesCoilProConstraint constraint = GetPoseStabilization(clip, scene.world);
            if (constraint == null)
            {
                logger.Warning("Coil Pro pose stabilization is not available for this clip");
                return;
            }
            // The constraint's current state is captured as the before value, so undo restores
            // exactly that state; the change runs through scene.Do as a ValueChangeCommand.
            scene.Do(new ValueChangeCommand<bool>(v => constraint.isConstraintActive = v, constraint.isConstraintActive, enable));
        }

        public static void GetTreadmillConstraintStatus(IActorClip clip, out bool isAvailable, out bool isEnabled) =>
            GetBodyConstraintStatus<TreadmillConstraint>(clip, out isAvailable, out isEnabled);

        public static void GetToeBendConstraintStatus(IActorClip clip, out bool isAvailable, out bool isEnabled) =>
            GetBodyConstraintStatus<ToeBendConstraint>(clip, out isAvailable, out isEnabled);

        /// <summary>
        /// Needs a non-null clip, unlike the Has checks. A flag stays at its default when the part
        /// it depends on is missing.
        /// </summary>
        public static LocomotionFilterData GetLocomotionData(IActorClip clip)
        {
            var data = new LocomotionFilterData();
            BaseLayer body = clip.GetBodyLayer();
            // Locomotion counts as available only when the body layer offers both locomotion and
            // the foot kinematic constraint.
            if (body != null && body.IsLocomotionAvailable() && body.IsFootKinematicConstraintAvailable(out _))
            {
                data.IsLocomotionAvailable = true;
                data.IsLocomotionEnabled = body.IsLocomotionActive();
            }
            // A legacy detector sets LegacyLocomotionEngine to true and so
            // IsElevationTrackingAvailable to false, though its snap values are still copied.
            if (body != null && body.IsLocomotionConstraintAvailable(out LocomotionConstraint detector))
            {
                data.IsLegacyLocomotionEngineAvailable = true;
                data.LegacyLocomotionEngine = detector is LocomotionLegacyConstraint;
                data.IsElevationTrackingAvailable = !data.LegacyLocomotionEngine;
                data.IsElevationTrackingEnabled = detector.isSnapSpaceActive;
                data.StepHeight = detector.snapSpaceValue;
                // Elevation tracking can be available yet not accessible when the device paired to
                // the actor's suit is another type.
                data.CanAccessElevationTracking = IsRecordedWithSmartsuitPro2(clip);
            }
            // The world is reached through the clip as an AnimationClip. Any other clip type
            // yields null, and so no pose stabilisation.
            SmartglovesCoilProConstraint poseStabilization = GetPoseStabilization(clip, (clip as AnimationClip)?.world as World);
            data.IsPoseStabilizationAvailable = poseStabilization != null;
            data.IsPoseStabilizationEnabled = poseStabilization?.isConstraintActive ?? false;
            return data;
        }

        /// <summary>Elevation tracking needs a Smartsuit Pro 2: the suit paired to the clip's actor.</summary>
        private static bool IsRecordedWithSmartsuitPro2(IActorClip clip) =>
            clip.TryGetMainTargetEntity(out var actor) && actor.GetComponentInChildren<NewtonComponent>() is { } newton &&
            newton.TryGetPairedBodyCapture(out var suit) && DeviceLibraryHelper.GetInputDevice(suit.device) == InputDevices.SMARTSUIT_PRO_2;

        /// <summary>The world's Coil Pro pose stabilisation, for a live clip with a glove whose Coil Pro is available.</summary>
        private static SmartglovesCoilProConstraint GetPoseStabilization(IActorClip clip, World world)
        {
            // Only live clips qualify. The constraint belongs to the world's live action, not to
            // the clip.
            if (world == null || !IsLiveClip(clip))
                return null;
            // At least one hand's action must be a SmartgloveLiveAction that reports
            // IsCoilProAvailable.
            bool glovesOnCoil = new[] { clip.GetLeftHandLayer(), clip.GetRightHandLayer() }
                .Any(layer => layer?.action is SmartgloveLiveAction { IsCoilProAvailable: true });
            // Null when no glove qualifies, or when the world has no such live action or
            // constraint.
            return glovesOnCoil ? world.GetCoilProLiveAction()?.GetFirstConstraintByType<SmartglovesCoilProConstraint>() : null;
        }

        private static void SetBodyConstraint<T>(IStudioScene scene, IActorClip clip, bool enable, ILogger logger) where T : BaseConstraint
        {
            // Only availability matters here; the current enabled state is discarded.
            GetBodyConstraintStatus<T>(clip, out bool isAvailable, out _);
            if (!isAvailable)
            {
                logger.Warning($"The clip's body layer has no {typeof(T).Name}");
                return;
            }
            // Reached only when the body action has a constraint of type T.
            scene.SetActiveConstraint(clip, enable, typeof(T));
        }

        private static void GetBodyConstraintStatus<T>(IActorClip clip, out bool isAvailable, out bool isEnabled) where T : BaseConstraint
        {
            // Any null along the chain makes the constraint both unavailable and disabled.
            T constraint = clip?.GetBodyLayer()?.action?.GetFirstConstraintByType<T>();
            isAvailable = constraint != null;
            isEnabled = constraint?.isConstraintActive ?? false;
        }
    }
}
