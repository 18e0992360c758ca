using Entities.Components.Animation;
using Entities.Components;

namespace StudioRuntimes
{
    /// <summary>An actor's retargeting target changed.</summary>
    public delegate void ActorSkinUpdated(NewtonComponent actor, AnimatableComponent previousTarget, AnimatableComponent newTarget);
}
