using System;
using System.Numerics;

namespace Entities.Components.Physics {
    /// <summary>A collider shaped by a mesh's vertices.</summary>
    public class MeshColliderComponent : EntityComponent {
        public Vector3[] vertices = Array.Empty<Vector3>();
    }
}
