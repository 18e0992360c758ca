using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.ClipPlayer;
using Entities.Events.WorldEvents;

namespace Entities.Persistence {
    /// <summary>The takes of the world, the one it plays and its recording events, next to the entities they pose.</summary>
    public partial class World {
        public EventList<IClipPlayer> clipPlayers { get; } = new EventList<IClipPlayer>();

        public void AddClipPlayer(IClipPlayer clip) {
            if (clipPlayers.Contains(clip)) return;
            clipPlayers.Add(clip);
            foreach (var animationClip in clip.GetClips()) animationClip.world = this;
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

        public bool TryGetActiveClip(out IClipPlayer clip) {
            clip = activeClip;
            return clip != null;
        }
    }
}
