using System.Collections.Generic;
using Entities;

namespace Jalvorix.LiveStreamService
{
    /// <summary>A character streamed by its joints (bound bones and their parents, parents first).</summary>
    public class CharacterOptions
    {
        public string Name { get; }
        public Entity[] Joints { get; }
        public Dictionary<string, float> Blendshapes { get; }

        public CharacterOptions(string name, Entity[] joints, Dictionary<string, float> blendshapes)
        {
            Name = name;
            Joints = joints;
            Blendshapes = blendshapes;
        }
    }
}
