using Entities.Animation;
using Entities.Components;
using Entities.Persistence;

namespace Entities.Helper {
    public static class WorldHelper {
        /// <summary>An actor's clip: its clip in the world's active take, else its live clip (from the devices paired to it).</summary>
        public static bool TryGetActorClip(Entity actorEntity, out IActorClip actorClip) {
            actorClip = null;
            if (actorEntity?.world is not World world || actorEntity.GetComponentInChildren<NewtonComponent>() is not { } actor) return false;
            if (world.activeClip != null && world.activeClip.IsEntityWithGuidInClip(actorEntity.guid, out var clip) && clip is ActorClip recorded)
                actorClip = recorded;
            else
                actorClip = world.CreateLiveClip(actor); // an actor with no device paired has its live clip too, resting
            return actorClip != null;
        }
    }
}
