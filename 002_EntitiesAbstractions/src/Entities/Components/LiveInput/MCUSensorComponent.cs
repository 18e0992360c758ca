using System.Numerics;
using EntityTypes.LiveInputFrames;

namespace Entities.Components.LiveInput {
    /// <summary>A device sensor kept in the scene (recorded with a take), as its last live frame gave it.</summary>
    public class MCUSensorComponent : EntityComponent, IMCUSensorData {
        public int sensorId { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.Identity;
        public float RelativeEmfResidual { get; set; }
        public bool IsEMFSaturated { get; set; }
        public bool isOffline { get; set; }

    }
}
