using System.Collections.Generic;
using Entities;
using Entities.Components;

namespace Jalvorix.LiveStreamService
{
    /// <summary>The actor or character a VMC stream sends: its root, bones and blendshapes.</summary>
    public class VMCActorOptions
    {
        public Entity Root { get; }
        public HumanoidComponent Humanoid { get; }
        public Dictionary<string, float> Blendshapes { get; }

        public VMCActorOptions(Entity root, HumanoidComponent humanoid, Dictionary<string, float> blendshapes)
        {
            Root = root;
            Humanoid = humanoid;
            Blendshapes = blendshapes;
        }
    }
}
