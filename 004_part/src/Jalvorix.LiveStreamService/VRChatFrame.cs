/*
 * Turns the current actor's pose into one OSC bundle on each CreateFrame call. For each tracker in
 * a fixed table it reads the mapped bone's world transform and writes two messages: the position,
 * then the rotation as Euler angles. Bones the humanoid lacks add no messages.
 */
using System;
using EntityMathematics.Extensions;
using EntityTypes.Animation;

namespace Jalvorix.LiveStreamService
{
    /// <summary>A VRChat OSC trackers frame: the hips, chest, feet, knees and elbows as trackers 1 to 8 and the head,
    /// each as a world position and Euler angles in degrees.</summary>
    public class VRChatFrame : ILiveStreamFrame
    {
        /// <summary>
        /// Each pair maps an OSC address segment to the bone it follows, and messages are written
        /// in this order.
        /// </summary>
        private static readonly (string tracker, HumanBodyBone bone)[] TRACKERS =
        {
            ("1", HumanBodyBone.Hips), ("2", HumanBodyBone.Chest), ("3", HumanBodyBone.LeftFoot), ("4", HumanBodyBone.RightFoot),
            ("5", HumanBodyBone.LeftLowerLeg), ("6", HumanBodyBone.RightLowerLeg), ("7", HumanBodyBone.LeftLowerArm),
            ("8", HumanBodyBone.RightLowerArm), ("head", HumanBodyBone.Head),
        };

        private readonly IVRChatFrameOptions _options;

        public VRChatFrame(IVRChatFrameOptions options) => _options = options ?? throw new ArgumentNullException(nameof(options));

        public byte[] CreateFrame(long timestampMs)
        {
            var osc = new OscPacketWriter();
            var humanoid = _options.GetActor()?.Humanoid;
            foreach (var (tracker, bone) in TRACKERS)
            {
                var transform = humanoid?.GetBoneEntity(bone)?.transform;
                // A missing actor, humanoid or bone entity gives null here, so only that tracker
                // is left out and the frame still goes on.
                if (transform == null) continue;
                var p = transform.position;
                var e = transform.rotation.ToEuler();
                osc.AddMessage($"/tracking/trackers/{tracker}/position", p.X, p.Y, p.Z);
                osc.AddMessage($"/tracking/trackers/{tracker}/rotation", e.X, e.Y, e.Z);
            }
            return osc.ToBundle();
        }
    }
}
