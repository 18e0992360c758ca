/*
 * Holds a mesh's named blend shape channels. The count treats a null array as zero, while the name
 * and deform-value getters index the array directly.
 */
using System;

namespace EntityTypes.BlendShapes {
    /// <summary>The blend shape channels of a mesh.</summary>
    public class Blendshape {
        public string name;
        public BlendshapeChannel[] blendshapeChannels = Array.Empty<BlendshapeChannel>();

        public int numberOfChannels => blendshapeChannels?.Length ?? 0;

        public string GetChannelName(int index) => blendshapeChannels[index].name;

        public float GetChannelDeformValue(int index) => blendshapeChannels[index].deformValue;
    }
}
