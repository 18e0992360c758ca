/*
 * Lets callers foreach over every TextureType value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EntityTypes.Texture {
    /// <summary>Every texture slot, in order.</summary>
    public class TextureTypeEnumerator : IEnumerable<TextureType> {
        /// <summary>
        /// Enum.GetValues returns values sorted by their numbers, so slots come from Diffuse to
        /// Occlusion, freshly built on each call.
        /// </summary>
        public IEnumerator<TextureType> GetEnumerator() => Enum.GetValues(typeof(TextureType)).Cast<TextureType>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
