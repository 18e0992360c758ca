/*
 * Carries one actor for JSONFrame's joint layout, where the joints come from the Newton
 * component's root hierarchy. Metadata, color and dimensions are set after construction. When
 * metadata or dimensions are left null, the frame writes false and zero.
 */
using System.Collections.Generic;
using Entities.Components;
using EntityTypes.Color;

namespace Jalvorix.LiveStreamService
{
    /// <summary>An actor streamed with its whole Newton skeleton (JSON v4).</summary>
    public class NewtonOptions
    {
        public string Name { get; }
        public NewtonComponent Newton { get; }
        public Dictionary<string, float> Blendshapes { get; }
        public ActorFrameMetaData ActorFrameMeta { get; set; }
        public Color Color { get; set; }
        public ActorFrameDimensions ActorFrameDimensions { get; set; }

        public NewtonOptions(string name, NewtonComponent newton, Dictionary<string, float> blendshapes)
        {
            Name = name;
            Newton = newton;
            Blendshapes = blendshapes;
        }
    }
}
