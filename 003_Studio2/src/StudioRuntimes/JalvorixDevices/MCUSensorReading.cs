using System.Numerics;
using EntityTypes.LiveInputFrames;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>One sensor's latest report from a live device: its index on the device, its status bits and whether it answers.</summary>
    public class MCUSensorReading : IMCUSensorData
    {
        public byte sensorType { get; }
        public byte statusFlags { get; }
        public Vector3 position { get; }
        public Quaternion rotation { get; } = Quaternion.Identity;
        public float RelativeEmfResidual { get; }
        public bool isOffline { get; }

        public MCUSensorReading(byte sensorType, byte statusFlags, bool isOffline)
        {
            this.sensorType = sensorType;
            this.statusFlags = statusFlags;
            this.isOffline = isOffline;
        }
    }
}
