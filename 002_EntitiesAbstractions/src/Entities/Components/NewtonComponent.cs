/*
 * Tracks which live input devices feed an actor by storing one guid per slot (body capture, left
 * glove, right glove, face capture) and resolving each guid against the world on every query, so
 * devices removed from the world stop being found. Pairing resets the calibrated flag, which only
 * MarkCalibrated sets again; the calibration checks are built on the pairing queries, and the coil
 * device is never paired directly but reached through a glove it is assigned to. It also writes
 * foot lock curves into time actions through the locomotion components and averages bone
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Components.Locomotion;
using Entities.Helper;
using EntityTypes;
using EntityTypes.Animation;
using EntityTypes.CommandApiTypes;

namespace Entities.Components {
    /// <summary>An actor (Newton): its skeleton and profile, the live input devices paired to it, and its
    /// calibration state.</summary>
    public class NewtonComponent : EntityComponent {
        /// <summary>
        /// An empty guid means the slot is free; TryGetPaired then reports not paired without
        /// searching the world.
        /// </summary>
        private Guid _bodyCaptureGuid;
        private Guid _smartgloveLeftGuid;
        private Guid _smartgloveRightGuid;
        private Guid _faceCaptureGuid;
        private bool _isCalibrated;
        /// <summary>
        /// Marked NonSerialized, so serializers that honour the attribute leave it out and a loaded
        /// actor starts outside the calibration pose.
        /// </summary>
        [NonSerialized] private bool _isInCalibrationState;
        private bool _showNewtonFace = true;

        public HumanoidComponent humanoidComponent => entity?.GetComponentInChildren<HumanoidComponent>();
        public ActorProfileComponent actorProfileComponent => entity?.root.GetComponentInChildren<ActorProfileComponent>();
        public AnimatableComponent animatableComponent => entity?.GetComponentInChildren<AnimatableComponent>();
        /// <summary>
        /// Adds the locomotion component on first access, so reading this property can change the
        /// entity.
        /// </summary>
        public LocomotionComponent locomotionComponent => entity?.AddComponentIfNotExist<LocomotionComponent>();
        public BipedGaitContainerComponent footGaitAnalyzerComponent => locomotionComponent?.footGaitAnalyzerComponent;

        public bool GetShowNewtonFace() => _showNewtonFace;

        /// <summary>
        /// The change notification carries the backing field's name, not a public property name.
        /// </summary>
        public void SetShowNewtonFace(bool show) => SetProperty(ref _showNewtonFace, show, nameof(_showNewtonFace));

        #region Pairing

        /// <summary>Pairs a device: gloves to their hand, face capture to the face, anything else as the body capture.</summary>
        public void Pair(BaseLiveInputComponent device) {
            // Case order matters: the right-glove pattern must precede the general glove pattern,
            // and any unmatched device type lands in the body slot, replacing what was there.
            switch (device) {
                case SmartglovesComponent glove when glove.IsRight:
                    _smartgloveRightGuid = glove.guid;
                    break;
                case SmartglovesComponent glove:
                    _smartgloveLeftGuid = glove.guid;
                    break;
                case FaceCaptureComponent face:
                    _faceCaptureGuid = face.guid;
                    break;
                case CoilProComponent:
                    // Thrown before any state changes, so slots and the calibrated flag stay as
                    // they were.
                    throw new ArgumentException("A Coil Pro attaches to an actor through its Smartgloves, not by pairing.");
                default:
                    _bodyCaptureGuid = device.guid;
                    break;
            }
            // Any pairing clears the previous calibration, even when the same device is paired
            // again.
            _isCalibrated = false;
            // Both pairing and unpairing notify under the name "Pair".
            RaisePropertyChanged(nameof(Pair));
            (entity?.world as Persistence.World)?.RaisePairStatusUpdated(this, device, true);
        }

        /// <summary>Unpairs a device from whichever slot holds it.</summary>
        public bool Unpair(BaseLiveInputComponent device) {
            var found = true;
            // Only the first slot holding the guid is cleared; unpairing leaves isCalibrated as it
            // was.
            if (_bodyCaptureGuid == device.guid) _bodyCaptureGuid = Guid.Empty;
            else if (_smartgloveLeftGuid == device.guid) _smartgloveLeftGuid = Guid.Empty;
            else if (_smartgloveRightGuid == device.guid) _smartgloveRightGuid = Guid.Empty;
            else if (_faceCaptureGuid == device.guid) _faceCaptureGuid = Guid.Empty;
            else found = false;
            if (found) {
                RaisePropertyChanged(nameof(Pair));
                (entity?.world as Persistence.World)?.RaisePairStatusUpdated(this, device, false);
            }
            return found;
        }

        private bool TryGetPaired<T>(Guid deviceGuid, bool onlyLive, out PairedSensorhubDevice<T> paired) where T : BaseLiveInputComponent {
            paired = null;
            if (deviceGuid == Guid.Empty || entity?.world == null)
                return false;
            // Searches every component of type T in the world on each call.
            var device = entity.world.GetComponents<T>().FirstOrDefault(c => c.guid == deviceGuid);
            // With onlyLive, a device that exists but is not live counts as unpaired.
            if (device == null || (onlyLive && !device.IsLive))
                return false;
            // A new wrapper is made on each call; it holds only the device reference.
            paired = new PairedSensorhubDevice<T>(device);
            return true;
        }

        public bool TryGetPairedBodyCapture(out PairedSensorhubDevice<BaseLiveInputComponent> paired, bool onlyLive = false, bool includeGloves = false) {
            // The body slot is tried first; gloves are a fallback only when includeGloves is set.
            if (TryGetPaired(_bodyCaptureGuid, onlyLive, out paired))
                return true;
            if (!includeGloves)
                return false;
            // Left is tried before right, and both calls share one out variable, so whichever
            // glove matched is the one wrapped.
            if (TryGetPaired(_smartgloveLeftGuid, onlyLive, out PairedSensorhubDevice<SmartglovesComponent> glove) ||
                TryGetPaired(_smartgloveRightGuid, onlyLive, out glove))
                paired = new PairedSensorhubDevice<BaseLiveInputComponent>(glove.device);
            // Null here means neither the body slot nor, when allowed, a glove resolved.
            return paired != null;
        }

        public bool TryGetPairedFaceCapture(out PairedSensorhubDevice<FaceCaptureComponent> paired, bool onlyLive = false) =>
            TryGetPaired(_faceCaptureGuid, onlyLive, out paired);

        public bool TryGetPairedSmartgloveLeft(out PairedSensorhubDevice<SmartglovesComponent> paired, bool onlyLive = false) =>
            TryGetPaired(_smartgloveLeftGuid, onlyLive, out paired);

        public bool TryGetPairedSmartgloveRight(out PairedSensorhubDevice<SmartglovesComponent> paired, bool onlyLive = false) =>
            TryGetPaired(_smartgloveRightGuid, onlyLive, out paired);

        public PairedSensorhubDevice<SmartglovesComponent> GetPairedSmartgloveLeft() => TryGetPairedSmartgloveLeft(out var p) ? p : null;

        public PairedSensorhubDevice<SmartglovesComponent> GetPairedSmartgloveRight() => TryGetPairedSmartgloveRight(out var p) ? p : null;

        /// <summary>The Coil Pro the actor's gloves are assigned to.</summary>
        public bool TryGetPairedCoilPro(out PairedSensorhubDevice<CoilProComponent> paired, bool onlyLive = false) {
            paired = null;
            // Left glove before right; the first glove with an assigned coil that meets the
            // liveness condition wins. The gloves themselves need not be live, only the coil is
            // checked when onlyLive is set.
            foreach (var glove in new[] { GetPairedSmartgloveLeft(), GetPairedSmartgloveRight() }) {
                if (glove != null && glove.device.TryGetAssignedCoilPro(out var coilPro) && (!onlyLive || coilPro.IsLive)) {
                    paired = new PairedSensorhubDevice<CoilProComponent>(coilPro);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Every device paired to the actor: body capture, gloves, face capture.</summary>
        public List<BaseLiveInputComponent> GetPairedDevices() {
            var devices = new List<BaseLiveInputComponent>();
            // No liveness filter, so offline devices still present in the world are listed; the
            // body query leaves out the glove fallback, so a glove appears only once.
            if (TryGetPairedBodyCapture(out var body)) devices.Add(body.device);
            if (TryGetPairedSmartgloveLeft(out var left)) devices.Add(left.device);
            if (TryGetPairedSmartgloveRight(out var right)) devices.Add(right.device);
            if (TryGetPairedFaceCapture(out var face)) devices.Add(face.device);
            return devices;
        }

        public bool IsPairedToBodyCapture(bool onlyLive) => TryGetPairedBodyCapture(out _, onlyLive);

        /// <summary>
        /// Any device in the body slot counts, live or not.
        /// </summary>
        public bool IsPairedToSmartsuitPro() => IsPairedToBodyCapture(false);

        /// <summary>Both hands have a glove paired.</summary>
        public bool IsPairedToSmartgloves(bool onlyLive) => TryGetPairedSmartgloveLeft(out _, onlyLive) && TryGetPairedSmartgloveRight(out _, onlyLive);

        /// <summary>
        /// Attached means a coil is assigned to either glove, whatever its liveness;
        /// IsCoilProConnected below also requires it to be live.
        /// </summary>
        public bool IsCoilProAttached(out CoilProComponent coilPro) {
            coilPro = TryGetPairedCoilPro(out var paired) ? paired.device : null;
            return coilPro != null;
        }

        public bool IsCoilProConnected(out CoilProComponent coilPro) {
            coilPro = TryGetPairedCoilPro(out var paired, true) ? paired.device : null;
            return coilPro != null;
        }

        #endregion

        #region Calibration

        /// <summary>Calibrated since its devices were paired.</summary>
        public bool isCalibrated => _isCalibrated;

        /// <summary>Held in the calibration pose while a calibration flow runs.</summary>
        public bool isInCalibrationState => _isInCalibrationState;

        /// <summary>Calibration needs a live body capture or live gloves.</summary>
        public bool IsCalibrationAllowed(out string reason) {
            reason = null;
            // A paired face capture alone never allows calibration.
            if (IsPairedToBodyCapture(true) || TryGetPairedSmartgloveLeft(out _, true) || TryGetPairedSmartgloveRight(out _, true))
                return true;
            reason = $"{entity?.root.name} has no live input device paired";
            return false;
        }

        /// <summary>Coil Pro calibration needs both gloves on a live coil, a found signal, a quality no worse than
        /// Stable, and the gloves outside the coil's minimum range and within its maximum range (scaled by distanceModifier).</summary>
        public bool IsCoilProCalibrationAllowed(out string reason, out CoilCalibrationState state, float distanceModifier = 1f) {
            // With no live coil the limit is 0, but the state check returns NotPaired before
            // distance is looked at. Example: a maximum range of 3 with a modifier of 0.5 allows
            // arm sensor distances up to 1.5.
            var maxDistance = IsCoilProConnected(out var coilPro) ? coilPro.MaximumRange * distanceModifier : 0f;
            // The quality threshold is fixed at Stable: a glove whose quality ranks above Stable
            // in the enum fails.
            state = GetCoilCalibrationState(maxDistance, CoilResidualQuality.Stable);
            reason = state == CoilCalibrationState.Allowed ? null : $"Coil Pro calibration is not possible: {state}";
            return state == CoilCalibrationState.Allowed;
        }

        /// <summary>The same check with the largest glove-to-coil distance and the worst quality given.</summary>
        public bool IsCoilProCalibrationAllowed(ref string reason, ref CoilCalibrationState state, float maxDistanceInMeters,
            CoilResidualQuality coilResidualQuality) {
            // Same states and reason text as the overload above, but the distance is an absolute
            // limit given by the caller instead of scaled from the coil's range.
            state = GetCoilCalibrationState(maxDistanceInMeters, coilResidualQuality);
            reason = state == CoilCalibrationState.Allowed ? null : $"Coil Pro calibration is not possible: {state}";
            return state == CoilCalibrationState.Allowed;
        }

        private CoilCalibrationState GetCoilCalibrationState(float maxDistance, CoilResidualQuality worstQuality) {
            // Checks run in a fixed priority and the first failing one is reported: pairing,
            // sensor error, lost signal, quality, too close, too far.
            var gloves = new[] { GetPairedSmartgloveLeft()?.device, GetPairedSmartgloveRight()?.device };
            // Both gloves must be paired and a live coil must be assigned to one of them.
            if (!IsCoilProConnected(out _) || gloves.Any(g => g == null))
                return CoilCalibrationState.NotPaired;
            if (gloves.Any(g => g.CoilSignalStatus == CoilSignalStatus.Error))
                return CoilCalibrationState.LocationSensorSaturation;
            if (gloves.Any(g => g.CoilSignalStatus != CoilSignalStatus.SignalFound))
                return CoilCalibrationState.HandsOccluded;
            if (gloves.Any(g => CoilProHelper.GetCoilSignalQuality(g) > worstQuality))
                return CoilCalibrationState.BadSignalQuality;
            if (gloves.Any(g => g.IsCoilProTooClose(out _)))
                return CoilCalibrationState.TooClose;
            // Distance is the length of the reported arm sensor position; a glove that cannot
            // report one is not counted as too far.
            if (gloves.Any(g => g.TryGetArmSensorPosition(out var p, out _) && p.Length() > maxDistance))
                return CoilCalibrationState.TooFar;
            return CoilCalibrationState.Allowed;
        }

        public bool IsCalibratable(out string reason) => IsCalibrationAllowed(out reason);

        /// <summary>Live devices are paired and the actor was not calibrated since they were.</summary>
        public bool NeedsCalibration() => !_isCalibrated && IsCalibrationAllowed(out _);

        /// <summary>Places the actor where it was calibrated: its root at the position, turned by the rotation.</summary>
        public void SetCalibrationPosition(Vector3 position, Quaternion rotation) {
            // World position and rotation go through the root transform's world setters, which
            // convert them into local values through its parent, if any.
            var root = entity.root.transform;
            root.position = position;
            root.rotation = rotation;
        }

        public void SetCalibrationState(bool state, CommandAPICalibrationInput input = null) {
            // Notifies under isInCalibrationState only when SetProperty reports a change.
            SetProperty(ref _isInCalibrationState, state, nameof(isInCalibrationState));
        }

        /// <summary>Marks the actor calibrated with its paired devices, until a device is paired again.</summary>
        public void MarkCalibrated() => SetProperty(ref _isCalibrated, true, nameof(isCalibrated));

        /// <summary>Sets the calibration state and puts the skeleton's bones in the given pose.</summary>
        public void SetCalibrationState(bool state, BalancedNewtonPose input) {
            // The flag is set first, even when there is no humanoid and no pose gets applied.
            SetCalibrationState(state);
            var humanoid = humanoidComponent;
            if (humanoid == null)
                return;
            // Only bones that resolve to an entity are posed; rotations are local, so each pose is
            // relative to the bone's parent.
            foreach (var bone in humanoid.boneGuids.Keys)
                if (humanoid.GetBoneEntity(bone) is { } boneEntity)
                    boneEntity.transform.localRotation = input.GetLocalRotation(bone);
        }

        #endregion

        /// <summary>Writes the given foot lock curves (true while a foot is locked) into the action as the "isLocked" curves of
        /// the feet, on the action's main target; replacing clears the keys there first, else the keys are merged in.
        /// Shifting moves the keys so that time zero falls on the action's first key.</summary>
        public void CopyFootLocksCurves(TimeAction action, bool replace, bool shiftToActionStart, FloatCurve leftFoot, FloatCurve rightFoot) {
            // Returns without writing if the action, animatable or gait container is missing;
            // reading footGaitAnalyzerComponent adds the locomotion and gait components when
            // absent.
            var animatable = animatableComponent;
            var gait = footGaitAnalyzerComponent;
            if (action == null || animatable == null || gait == null) return;
            action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, animatable);
            // Example: if the action's keys start at time 200, a source key at 0 is written at
            // 200; without shifting it stays at 0.
            var offset = shiftToActionStart ? action.GetKeyRange().start : TimeLong.zero;
            // Each foot is written on its own; a null curve or a missing foot analyzer skips only
            // that foot.
            CopyFootLocksCurve(action, animatable, gait.LeftFootAnalyzer, leftFoot, replace, offset);
            CopyFootLocksCurve(action, animatable, gait.RightFootAnalyzer, rightFoot, replace, offset);
        }

        private static void CopyFootLocksCurve(TimeAction action, AnimatableComponent animatable, EntityComponent footAnalyzer, FloatCurve source,
            bool replace, TimeLong offset) {
            if (source == null || footAnalyzer == null) return;
            // The curve name is the main target prefix plus the analyzer's isLocked property path,
            // matching the target just set on the action.
            var path = animatable.GetPathForPropertyInComponent(footAnalyzer, "isLocked").ToString();
            // Created with the Constant key type when the curve does not exist yet.
            var target = action.fCurves.GetOrAdd(BaseLayer.MAIN_TARGET + "/" + path, CurveKeyType.Constant);
            if (replace)
                while (target.keyCount > 0) target.RemoveKey(target.keyCount - 1);
            for (var i = 0; i < source.keyCount; i++)
                target.AddKey(source.GetKeyTime(i) + offset, source.GetKeyValue(i));
        }

        /// <summary>The mean of the bound bones' world positions, or the entity's position when none are bound.</summary>
        public Vector3 GetCenterOfMass() {
            var humanoid = humanoidComponent;
            // Bones whose guid no longer resolves to an entity are skipped, not counted as zero.
            var bones = humanoid == null
                ? Array.Empty<Vector3>()
                : humanoid.boneGuids.Keys.Select(b => humanoid.GetBoneEntity(b)).Where(e => e != null).Select(e => e.transform.position).ToArray();
            // Unweighted mean, every bone counts equally. Example: bones at (0,0,0) and (0,2,0)
            // give (0,1,0).
            return bones.Length == 0 ? entity.transform.position : bones.Aggregate(Vector3.Zero, (a, b) => a + b) / bones.Length;
        }
    }
}
