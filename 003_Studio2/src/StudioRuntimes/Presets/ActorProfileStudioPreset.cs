using Entities.Components;
using GarmeDor.models;

namespace StudioRuntimes.Presets
{
    /// <summary>A team preset of an actor's profile: its JSON data read as ActorProfileData.</summary>
    public class ActorProfileStudioPreset : StudioPreset, IActorProfilePreset
    {
        public ActorProfileStudioPreset(RmpPreset preset) : base(preset)
        {
        }

        ActorProfileData IStudioPreset<ActorProfileData>.PresetData => GetData<ActorProfileData>();
    }
}
