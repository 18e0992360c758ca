/*
 * Carries one actor for JSONFrame. The name, humanoid and blendshapes are fixed at construction,
 * while metadata, color and dimensions are set afterwards.
 */
using System.Collections.Generic;
using Entities.Components;
using EntityTypes.Color;

namespace Jalvorix.LiveStreamService
{
    /// <summary>An actor streamed by its humanoid bones (JSON v3).</summary>
    public class ActorOptions
    {
        public string Name { get; }
        public HumanoidComponent Humanoid { get; }
        public Dictionary<string, float> Blendshapes { get; }
        /// <summary>
        /// When left null, JSONFrame writes all flags as false.
        /// </summary>
        public ActorFrameMetaData ActorFrameMeta { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// When left null, JSONFrame writes zero height and leg length.
        /// </summary>
        public ActorFrameDimensions ActorFrameDimensions { get; set; }

        public ActorOptions(string name, HumanoidComponent humanoid, Dictionary<string, float> blendshapes)
        {
            Name = name;
            Humanoid = humanoid;
            Blendshapes = blendshapes;
        }
    }
}
