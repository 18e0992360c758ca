using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events.LiveInputEvents;
using Entities.Events.WorldEvents;

namespace Entities.Persistence {
    /// <summary>The takes of the world, the one it plays and its recording events, next to the entities they pose.</summary>
    public partial class World {
        public EventList<IClipPlayer> clipPlayers { get; } = new EventList<IClipPlayer>();

        private SceneAnimation _animation;
        /// <summary>The takes (the same list as <see cref="clipPlayers"/>) and the live actions of the world.</summary>
        public SceneAnimation animation {
            get {
                if (_animation != null) return _animation;
                _animation = new SceneAnimation(this, clipPlayers);
                _animation.sceneLiveActions.onItemAdded += (s, action) => {
                    if (action is CoilProLiveAction coilPro)
                        OnLiveActorClipAddCoil?.Invoke(this, new LiveActorClipAddCoilEventArg(coilPro.GetLiveInputComponent<CoilProComponent>().entity.root));
                };
                return _animation;
            }
        }

        /// <summary>Raised when a Coil Pro's live action comes into the world.</summary>
        public event EventHandler<LiveActorClipAddCoilEventArg> OnLiveActorClipAddCoil;

        /// <summary>The live action of type T whose device is in the animatable's hierarchy.</summary>
        public T FindLiveActionFor<T>(AnimatableComponent animatable) where T : BaseLiveAction {
            var devices = animatable.entity.GetHierarchy().SelectMany(e => e.components).ToList();
            return animation.sceneLiveActions.OfType<T>().FirstOrDefault(a => devices.Contains(a.GetLiveInputComponent<BaseLiveInputComponent>()));
        }

        /// <summary>Raised when a device of the world is paired to an actor or unpaired from it.</summary>
        public event EventHandler<PairStatusEventArgs> onPairStatusUpdated;

        internal void RaisePairStatusUpdated(NewtonComponent actor, BaseLiveInputComponent device, bool wasPaired) {
            var action = animation.sceneLiveActions.FirstOrDefault(a => a.GetLiveInputComponent<BaseLiveInputComponent>() == device);
            if (action != null)
                onPairStatusUpdated?.Invoke(this, new PairStatusEventArgs(action, CreateLiveClip(actor), wasPaired));
        }

        public CoilProLiveAction GetCoilProLiveAction() => animation.sceneLiveActions.OfType<CoilProLiveAction>().FirstOrDefault();

        /// <summary>The clips a recording started now would make: one live actor clip for each actor with a paired body
        /// capture device (gloves count), the clip's layers playing the live actions of its devices.</summary>
        public List<ActorClip> GetRecordableClips() =>
            GetComponents<NewtonComponent>().Where(n => n.TryGetPairedBodyCapture(out _, false, true)).Select(CreateLiveClip).ToList();

        /// <summary>A live clip of an actor: a layer for the live action of each device paired to it, the actor its target.</summary>
        internal ActorClip CreateLiveClip(NewtonComponent actor) {
            var clip = new ActorClip(actor.entity.root.name, actor.entity.root.guid) { world = this };
            foreach (var device in actor.GetPairedDevices()) {
                var action = animation.sceneLiveActions.FirstOrDefault(a => a.GetLiveInputComponent<BaseLiveInputComponent>() == device);
                if (action == null) continue;
                if (actor.animatableComponent != null) action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, actor.animatableComponent);
                clip.AddLayer(new BaseLayer(action, null));
            }
            return clip;
        }

        public void AddClipPlayer(IClipPlayer clip) {
            if (clipPlayers.Contains(clip)) return;
            foreach (var animationClip in clip.GetClips()) animationClip.world = this; // before the add, so its listeners find the clips' targets
            clipPlayers.Add(clip);
        }

        /// <summary>Run once the world was read or took takes made elsewhere: its components, then the animatables its takes'
        /// actions play on, find what they refer to by id in this world.</summary>
        public override void OnDeserialize() {
            base.OnDeserialize();
            foreach (var target in clipPlayers.SelectMany(p => p.GetClips()).SelectMany(c => c.GetLayers()).SelectMany(l => l.action?.animatables ?? new()))
                target.target.Resolve(this);
        }

        public IClipPlayer GetClipPlayerByID(Guid guid) => clipPlayers.FirstOrDefault(c => c.guid == guid);

        public IClipPlayer activeClip { get; private set; }

        public event EventHandler<ActiveClipEventArgs> onSetActiveClip;
        public event EventHandler<ActiveClipEventArgs> onClearActiveClip;

        /// <summary>Makes a take (added to the world's takes if new) the one played; null clears it.</summary>
        public void SetActiveClip(IClipPlayer clip) {
            if (activeClip == clip) return;
            var previous = activeClip;
            if (clip != null) AddClipPlayer(clip);
            activeClip = clip;
            if (previous != null) onClearActiveClip?.Invoke(this, new ActiveClipEventArgs(previous));
            if (clip != null) onSetActiveClip?.Invoke(this, new ActiveClipEventArgs(clip));
        }

        public event EventHandler<OnRecordingStartedEventArgs> onRecordingStarted;
        public event EventHandler<OnRecordingStoppedEventArgs> onRecordingStopped;

        public void RaiseRecordingStarted(IEnumerable<Entity> entitiesBeingRecorded) =>
            onRecordingStarted?.Invoke(this, new OnRecordingStartedEventArgs(entitiesBeingRecorded));

        public void RaiseRecordingStopped(IClipPlayer recordedClip) => onRecordingStopped?.Invoke(this, new OnRecordingStoppedEventArgs(recordedClip));

        public void RemoveActiveClip() => SetActiveClip(null);

        public bool TryGetActiveClip(out IClipPlayer clip) {
            clip = activeClip;
            return clip != null;
        }
    }
}
