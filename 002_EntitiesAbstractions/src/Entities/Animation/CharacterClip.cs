using System;
using System.Linq;
using Entities.Animation.Layers;

namespace Entities.Animation {
    /// <summary>A clip of a character (a rigged model), played on its body.</summary>
    public class CharacterClip : AnimationClip {
        public CharacterClip(string name, Guid characterGuid) : base(name, characterGuid) { }

        public BaseLayer GetBodyLayer() => GetLayers().FirstOrDefault();
    }
}
