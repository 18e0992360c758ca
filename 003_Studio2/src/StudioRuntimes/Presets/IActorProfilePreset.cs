using Entities.Components;

namespace StudioRuntimes.Presets
{
    /// <summary>A preset of an actor's profile (body measurements and colour).</summary>
    public interface IActorProfilePreset : IStudioPreset<ActorProfileData>
    {
    }
}
