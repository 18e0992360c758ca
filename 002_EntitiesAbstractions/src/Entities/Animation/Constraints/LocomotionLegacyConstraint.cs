using System.Numerics;

namespace Entities.Animation.Constraints {
    /// <summary>The earlier foot locking: a foot counts as planted whenever it is near the floor, however it moves.</summary>
    public class LocomotionLegacyConstraint : LocomotionConstraint {
        protected override bool IsPlanted(Vector3 previous, Vector3 current, float deltaTime) => current.Y <= heightThreshold;
    }
}
