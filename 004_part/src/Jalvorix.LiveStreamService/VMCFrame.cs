/*
 * Writes one OSC bundle per call. A status message and a time in seconds always come first. Only
 * when an actor is present do the root pose, each bound bone's local pose, each blendshape value
 * and a closing apply message follow.
 */
using System;
using Entities.Components;
using EntityTypes.Animation;

namespace Jalvorix.LiveStreamService
{
    /// <summary>A VMC protocol frame: an OSC bundle with the root pose, every bound bone's local pose (Unity bone
    /// names) and the blendshape values.</summary>
    public class VMCFrame : ILiveStreamFrame
    {
        private readonly IVMCFrameOptions _options;

        public VMCFrame(IVMCFrameOptions options) => _options = options ?? throw new ArgumentNullException(nameof(options));

        public byte[] CreateFrame(long timestampMs)
        {
            var osc = new OscPacketWriter();
            var actor = _options.GetActor();
            // OK is 1 with an actor and 0 without; a frame without an actor ends right after the
            // time.
            osc.AddMessage("/VMC/Ext/OK", actor == null ? 0 : 1);
            // Milliseconds become float seconds, for example 1500 gives 1.5.
            osc.AddMessage("/VMC/Ext/T", timestampMs / 1000f);
            if (actor == null) return osc.ToBundle();

            var root = actor.Root.transform;
            osc.AddMessage("/VMC/Ext/Root/Pos", "root", root.position.X, root.position.Y, root.position.Z,
                root.rotation.X, root.rotation.Y, root.rotation.Z, root.rotation.W);
            foreach (HumanBodyBone bone in Enum.GetValues(typeof(HumanBodyBone)))
            {
                // Skipped because the root pose is already sent from actor.Root above.
                if (bone == HumanBodyBone.Root) continue;
                var transform = actor.Humanoid?.GetBoneEntity(bone)?.transform;
                if (transform == null) continue;
                // The pose relative to the bone's parent, not a world pose.
                var p = transform.localPosition;
                var r = transform.localRotation;
                osc.AddMessage("/VMC/Ext/Bone/Pos", bone.ToString(), p.X, p.Y, p.Z, r.X, r.Y, r.Z, r.W);
            }
            // Blendshapes must not be null here, or the loop throws.
            foreach (var blendshape in actor.Blendshapes)
                osc.AddMessage("/VMC/Ext/Blend/Val", blendshape.Key, blendshape.Value);
            // Sent after all values, even when there are no blendshapes.
            osc.AddMessage("/VMC/Ext/Blend/Apply");
            return osc.ToBundle();
        }
    }
}
