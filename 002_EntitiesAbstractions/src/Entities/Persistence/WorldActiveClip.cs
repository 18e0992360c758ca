using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.ClipPlayer;

namespace Entities.Persistence {
    /// <summary>The takes of the world and the one it plays, next to the entities they pose.</summary>
    public partial class World {
        public EventList<IClipPlayer> clipPlayers { get; } = new EventList<IClipPlayer>();

        public void AddClipPlayer(IClipPlayer clip) {
            if (!clipPlayers.Contains(clip)) clipPlayers.Add(clip);
        }

        public IClipPlayer GetClipPlayerByID(Guid guid) => clipPlayers.FirstOrDefault(c => c.guid == guid);

        public IClipPlayer activeClip { get; private set; }

        public event EventHandler<ActiveClipEventArgs> onSetActiveClip;
        public event EventHandler<ActiveClipEventArgs> onClearActiveClip;

        /// <summary>Makes a take the one played; null clears it.</summary>
        public void SetActiveClip(IClipPlayer clip) {
            if (activeClip == clip) return;
            var previous = activeClip;
            activeClip = clip;
            if (previous != null) onClearActiveClip?.Invoke(this, new ActiveClipEventArgs(previous));
            if (clip != null) onSetActiveClip?.Invoke(this, new ActiveClipEventArgs(clip));
        }

        public bool TryGetActiveClip(out IClipPlayer clip) {
            clip = activeClip;
            return clip != null;
        }
    }
}
