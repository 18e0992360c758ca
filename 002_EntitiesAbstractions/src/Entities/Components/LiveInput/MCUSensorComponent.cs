using System.Numerics;
using EntityTypes.LiveInputFrames;

namespace Entities.Components.LiveInput {
    /// <summary>A device sensor kept in the scene (and recorded with a take), as the last live frame gave it.</summary>
    public class MCUSensorComponent : EntityComponent, IMCUSensorData {
        public byte sensorType { get; set; }
        public byte statusFlags { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.Identity;
        public float RelativeEmfResidual { get; set; }
        public bool isOffline { get; set; }

        /// <summary>The EMF saturation bit of the status flags.</summary>
        public bool IsEMFSaturated {
            get => this.GetEmfSaturated();
            set => statusFlags = (byte)(value
                ? statusFlags | (byte)MCUSensorStatusFlags.EmfSaturated
                : statusFlags & ~(byte)MCUSensorStatusFlags.EmfSaturated);
        }
    }
}
