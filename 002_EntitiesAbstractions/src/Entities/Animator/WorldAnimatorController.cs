using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.Animation;
using StudioRuntimes;

namespace Entities.Animator {
    /// <summary>Plays the world's active clip and records live input into new clips. The player loop calls
    /// <see cref="Update"/> once a frame; time events are raised from there and from the transport calls.</summary>
    public class WorldAnimatorController : IDisposable {
        public const float DEFAULT_FRAME_RATE = 60f;
        /// <summary>The key a glove layer's action knows the glove's animatable by, as its coil sensor curves name it.</summary>
        public const string SMARTGLOVE_TARGET = "Smartglove";

        private readonly World _world;
        private readonly Dictionary<NewtonComponent, TimeAction> _recordings = new Dictionary<NewtonComponent, TimeAction>();
        private readonly Dictionary<SmartglovesComponent, TimeAction> _gloveRecordings = new Dictionary<SmartglovesComponent, TimeAction>();
        private TimeLong _recordStart;
        private TimeLong _recordTime;
        private string _recordName;
        private int _takeCount;
        private bool _disposed;
        private IAnimatorClock _clock;

        public bool isPlaying { get; private set; }
        public bool isRecording { get; private set; }
        public bool isLooping { get; private set; }
        /// <summary>When set, the pose of the current time is applied every frame even while paused.</summary>
        public bool isIdlingUpdate { get; set; } = true;
        public float frameRate { get; set; } = DEFAULT_FRAME_RATE;
        public TimeLong currentTime { get; private set; }
        public TimeLong minTime => _world.activeClip?.GetPlayRange().start ?? TimeLong.zero;
        public TimeLong maxTime => _world.activeClip?.GetPlayRange().end ?? TimeLong.zero;

        public float normalizedTime {
            get {
                var duration = (maxTime - minTime).ticks;
                return duration <= 0 ? 0f : (float)((currentTime - minTime).ticks / (double)duration);
            }
        }

        public event EventHandler<TimeUpdateEventArgs> onTimeUpdated;

        public WorldAnimatorController(World world, bool isLooping) {
            _world = world ?? throw new ArgumentNullException(nameof(world));
            this.isLooping = isLooping;
            currentTime = minTime;
        }

        public void SetLoop(bool loop) => isLooping = loop;

        /// <summary>Takes its frames from a clock (the player loop's) instead of calls to <see cref="Update"/>.</summary>
        public void SetClock(IAnimatorClock clock) {
            if (_clock != null) _clock.onTick -= Clock_onTick;
            _clock = clock;
            if (_clock != null) _clock.onTick += Clock_onTick;
        }

        private void Clock_onTick(object sender, float deltaTime) => Update(deltaTime);

        private readonly System.Diagnostics.Stopwatch _sinceFireEvents = new System.Diagnostics.Stopwatch();

        /// <summary>Called once a frame by the program's main loop: when no clock drives the animator, advances it by the
        /// time since the last call, which raises its time events on the calling thread.</summary>
        public void FireEvents() {
            if (_clock != null) return;
            var deltaTime = _sinceFireEvents.IsRunning ? (float)_sinceFireEvents.Elapsed.TotalSeconds : 0f;
            _sinceFireEvents.Restart();
            Update(deltaTime);
        }

        public void Play() {
            if (_disposed || _world.activeClip == null || isRecording) return;
            if (currentTime >= maxTime) currentTime = minTime;
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        /// <summary>Stops playing and goes back to the start.</summary>
        public void StopPlayback() {
            isPlaying = false;
            GoTo(minTime);
        }

        /// <summary>Goes to a time within the play range; poses the world there unless told not to.</summary>
        public void GoTo(TimeLong time, bool pipeDataAtTarget = true) {
            currentTime = TimeLong.Max(minTime, TimeLong.Min(time, maxTime));
            if (pipeDataAtTarget) Pose();
            RaiseTimeUpdated();
        }

        public void GoToNormalizedTime(float normalized) =>
            GoTo(minTime + new TimeLong((long)((maxTime - minTime).ticks * (double)Math.Clamp(normalized, 0f, 1f))));

        public void GoToNextFrame() => GoTo(currentTime + new TimeLong(1, frameRate));

        public void GoToPreviousFrame() => GoTo(currentTime - new TimeLong(1, frameRate));

        /// <summary>Advances playback or recording by a frame's time, then the world tells its listeners it was updated.</summary>
        public void Update(float deltaTime) {
            if (_disposed) return;
            if (isRecording) {
                _recordTime += new TimeLong((double)deltaTime);
                KeyRecordings(_recordTime);
            }
            else if (isPlaying) {
                var next = currentTime + new TimeLong((double)deltaTime);
                var duration = (maxTime - minTime).ticks;
                if (next > maxTime) {
                    if (isLooping && duration > 0) next = minTime + new TimeLong((next - minTime).ticks % duration);
                    else {
                        next = maxTime;
                        isPlaying = false;
                    }
                }
                GoTo(next);
            }
            else if (isIdlingUpdate) Pose();
            _world.FireCurrentEventQueue();
        }

        /// <summary>Poses the world at the current time and carries actors' motion onto their characters.</summary>
        private void Pose() {
            _world.activeClip?.Evaluate(currentTime, _world);
            HumanoidRetargeter.RetargetAll(_world);
        }

        /// <summary>Starts recording every actor with a paired body capture device, from time.</summary>
        public Task<bool> Record(TimeLong time, string clipName, RecordingContext context) {
            if (_disposed || isRecording) return Task.FromResult(false);
            var actors = _world.GetComponents<NewtonComponent>().Where(n => n.TryGetPairedBodyCapture(out _, false, true)).ToList();
            if (actors.Count == 0) return Task.FromResult(false);

            isPlaying = false;
            _recordings.Clear();
            foreach (var actor in actors) _recordings[actor] = new TimeAction { name = actor.entity.root.name };
            _gloveRecordings.Clear();
            foreach (var glove in actors.SelectMany(GetRecordedGloves)) {
                var action = _gloveRecordings[glove] = new TimeAction { name = glove.entity.name };
                action.SetAnimatableTarget(SMARTGLOVE_TARGET, glove.entity.AddComponentIfNotExist<AnimatableComponent>());
            }
            _recordStart = time;
            _recordTime = TimeLong.zero;
            _recordName = string.IsNullOrWhiteSpace(context?.CustomClipName) ? clipName : context.CustomClipName;
            isRecording = true;
            foreach (var actor in actors) SetDevicesRecording(actor, true);
            KeyRecordings(_recordTime);
            _world.RaiseRecordingStarted(actors.Select(a => a.entity.root).ToList());
            return Task.FromResult(true);
        }

        /// <summary>Ends the recording at stopTimestamp and makes a take of one actor clip per recorded actor.</summary>
        public Task<IClipPlayer> StopRecording(TimeLong stopTimestamp, IProgress<float> progress, bool forceSetActiveClip, bool setActiveClip) {
            if (!isRecording) throw new InvalidOperationException("Not recording.");
            isRecording = false;
            foreach (var actor in _recordings.Keys) SetDevicesRecording(actor, false);
            var end = stopTimestamp - _recordStart;
            if (end > _recordTime) KeyRecordings(end);

            var clips = new List<AnimationClip>();
            foreach (var pair in _recordings) {
                var root = pair.Key.entity.root;
                var clip = new ActorClip(root.name, root.guid);
                // Foot locks found in the motion, for the timeline to edit.
                var footLocks = CreateFootLocks(pair.Key);
                var detector = new LocomotionConstraint();
                pair.Value.constraints.Add(detector);
                pair.Value.constraints.Add(footLocks);
                detector.DetectFootLocks(pair.Value, _world, pair.Value.GetKeyRange(), frameRate, footLocks);
                var roles = GetRecordedRoles(pair.Key);
                // Which devices the motion came from, for the recording and export metrics.
                pair.Value.constraints.Add(new SmartsuitProConstraint());
                var gloves = GetRecordedGloves(pair.Key).Where(_gloveRecordings.ContainsKey).ToList();
                if (gloves.Count > 0) pair.Value.constraints.Add(new SmartglovesConstraint());
                var layer = new TimeActionInstanceLayer(pair.Value, TimeLong.zero, null, "Body") { role = roles };
                AddFootLockShortcuts(layer, pair.Key);
                clip.AddLayer(layer);
                // Each glove's own layer, with its coil sensor as recorded, over the body's range.
                foreach (var glove in gloves)
                    clip.AddLayer(new TimeActionInstanceLayer(_gloveRecordings[glove], TimeLong.zero, layer.range, glove.IsRight ? "Right Hand" : "Left Hand") {
                        role = glove.IsRight ? ActorClip.LayerRole.GloveR : ActorClip.LayerRole.GloveL
                    });
                clips.Add(clip);
                progress?.Report(clips.Count / (float)_recordings.Count);
            }
            _recordings.Clear();
            _gloveRecordings.Clear();

            var take = new ClipGroup(string.IsNullOrWhiteSpace(_recordName) ? $"Take {++_takeCount}" : _recordName, clips);
            _world.AddClipPlayer(take);
            _world.RaiseRecordingStopped(take);
            if (forceSetActiveClip || setActiveClip) {
                _world.SetActiveClip(take);
                GoTo(minTime);
            }
            return Task.FromResult<IClipPlayer>(take);
        }

        public void Dispose() {
            SetClock(null);
            _disposed = true;
            isPlaying = false;
            isRecording = false;
            _recordings.Clear();
        }

        /// <summary>Marks the live actions of the actor's paired devices as recorded or not.</summary>
        private static void SetDevicesRecording(NewtonComponent actor, bool recording) {
            var actions = new List<Animation.Actions.LiveActions.BaseLiveAction>();
            if (actor.TryGetPairedBodyCapture(out var body)) actions.Add(body.liveAction);
            if (actor.TryGetPairedSmartgloveLeft(out var left)) actions.Add(left.liveAction);
            if (actor.TryGetPairedSmartgloveRight(out var right)) actions.Add(right.liveAction);
            if (actor.TryGetPairedFaceCapture(out var face)) actions.Add(face.liveAction);
            foreach (var action in actions) if (action != null) action.isRecording = recording;
        }

        private void KeyRecordings(TimeLong time) {
            foreach (var pair in _recordings)
                foreach (var entity in pair.Key.entity.root.GetHierarchy())
                    pair.Value.KeyTransform(entity, time);
            foreach (var pair in _gloveRecordings) KeyCoilSensor(pair.Value, pair.Key, time);
        }

        /// <summary>Keys the glove's coil sensor as its live data gives it, under the paths of the sensor's properties: the
        /// residual of its location solve, its position against the coil, its EMF saturation and whether the coil signal is lost.</summary>
        private static void KeyCoilSensor(TimeAction action, SmartglovesComponent glove, TimeLong time) {
            var sensor = glove.GetMCUComponentForSensorType((byte)SensorType.ABSOLUTE_ORIENTATION);
            var animatable = action.animatables.Find(t => t.key == SMARTGLOVE_TARGET).target.component;
            glove.TryGetArmSensorPosition(out var position, out _);
            Curve("RelativeEmfResidual", path => new FloatCurve(path)).AddKey(time, glove.CoilResidual);
            Curve("position", path => new Vector3Curve(path)).AddKey(time, position);
            Curve("IsEMFSaturated", path => new FloatCurve(path, CurveKeyType.Constant)).AddKey(time, sensor.IsEMFSaturated);
            Curve("isOffline", path => new FloatCurve(path, CurveKeyType.Constant)).AddKey(time, glove.CoilSignalStatus != CoilSignalStatus.SignalFound);

            T Curve<T>(string property, Func<string, T> create) where T : IAnimationCurve {
                var path = SMARTGLOVE_TARGET + "|" + animatable.GetPathForAnimationAttributeInComponentByPropertyName(sensor, property);
                if (!(action.baseFCurves.GetBaseCurve(path) is T curve)) action.baseFCurves.SetBaseCurve(path, curve = create(path));
                return curve;
            }
        }

        private static ActorClip.LayerRole GetRecordedRoles(NewtonComponent actor) =>
            ActorClip.LayerRole.Suit | (actor.TryGetPairedFaceCapture(out _) ? ActorClip.LayerRole.FaceCapture : 0);

        private static IEnumerable<SmartglovesComponent> GetRecordedGloves(NewtonComponent actor) =>
            new[] { actor.GetPairedSmartgloveLeft()?.device, actor.GetPairedSmartgloveRight()?.device }.Where(g => g != null);

        /// <summary>The actor as the layer's main target and, when it has both feet, their lock states as the "Left Foot" and
        /// "Right Foot" curves.</summary>
        private static void AddFootLockShortcuts(BaseLayer layer, NewtonComponent actor) {
            var animatable = actor.animatableComponent;
            if (animatable == null) return;
            layer.action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, animatable);
            var gait = actor.footGaitAnalyzerComponent;
            if (gait?.LeftFootAnalyzer == null || gait.RightFootAnalyzer == null) return;
            layer.curveShortcuts.Add(new CurveReference("Left Foot", BaseLayer.MAIN_TARGET,
                animatable.GetPathForPropertyInComponent(gait.LeftFootAnalyzer, "isLocked").ToString()));
            layer.curveShortcuts.Add(new CurveReference("Right Foot", BaseLayer.MAIN_TARGET,
                animatable.GetPathForPropertyInComponent(gait.RightFootAnalyzer, "isLocked").ToString()));
        }

        private static FootKinematicConstraint CreateFootLocks(NewtonComponent actor) {
            var humanoid = actor.humanoidComponent;
            return new FootKinematicConstraint(humanoid?.GetBoneEntity(HumanBodyBone.Hips)?.guid ?? actor.entity.root.guid,
                humanoid?.GetBoneEntity(HumanBodyBone.LeftFoot)?.guid ?? Guid.Empty,
                humanoid?.GetBoneEntity(HumanBodyBone.RightFoot)?.guid ?? Guid.Empty) { isConstraintActive = true };
        }

        private void RaiseTimeUpdated() => onTimeUpdated?.Invoke(this, new TimeUpdateEventArgs(currentTime, normalizedTime));
    }
}
