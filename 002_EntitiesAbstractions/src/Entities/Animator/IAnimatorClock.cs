using System;

namespace Entities.Animator {
    /// <summary>What drives an animator: a tick once a frame of the player loop with the seconds since the last one.</summary>
    public interface IAnimatorClock {
        event EventHandler<float> onTick;
    }
}
