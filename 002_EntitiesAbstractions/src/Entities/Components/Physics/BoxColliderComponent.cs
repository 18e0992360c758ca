using System.Numerics;

namespace Entities.Components.Physics {
    /// <summary>A box collider, in the entity's local space.</summary>
    public class BoxColliderComponent : EntityComponent {
        public Vector3 Center;
        public Vector3 Size = Vector3.One;
    }
}
