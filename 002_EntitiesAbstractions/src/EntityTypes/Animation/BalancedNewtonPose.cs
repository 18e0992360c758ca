using System.Collections.Generic;
using System.Numerics;

namespace EntityTypes.Animation {
    /// <summary>A pose an actor returns to when its calibration is cleared: local bone rotations.</summary>
    public class BalancedNewtonPose {
        /// <summary>The balanced T-pose: every bone unrotated against its parent.</summary>
        public static readonly BalancedNewtonPose BalancePose = new BalancedNewtonPose(new Dictionary<HumanBodyBone, Quaternion>());

        private readonly IReadOnlyDictionary<HumanBodyBone, Quaternion> _rotations;

        public BalancedNewtonPose(IReadOnlyDictionary<HumanBodyBone, Quaternion> rotations) {
            _rotations = rotations;
        }

        /// <summary>A bone's local rotation in this pose (unrotated when the pose does not name it).</summary>
        public Quaternion GetLocalRotation(HumanBodyBone bone) => _rotations.TryGetValue(bone, out var r) ? r : Quaternion.Identity;
    }
}
