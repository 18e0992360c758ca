using System;
using Entities.Animation.ClipPlayer;

namespace Entities.Persistence {
    /// <summary>The clip the world plays, next to the entities it poses.</summary>
    public partial class World {
        public IClipPlayer activeClip { get; private set; }

        public event EventHandler<IClipPlayer> onActiveClipChanged;

        public void SetActiveClip(IClipPlayer clip) {
            if (activeClip == clip) return;
            activeClip = clip;
            onActiveClipChanged?.Invoke(this, clip);
        }

        public bool TryGetActiveClip(out IClipPlayer clip) {
            clip = activeClip;
            return clip != null;
        }
    }
}
