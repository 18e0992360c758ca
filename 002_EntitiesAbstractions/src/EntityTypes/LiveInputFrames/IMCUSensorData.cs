using System.Numerics;

namespace EntityTypes.LiveInputFrames {
    /// <summary>One sensor of a device's microcontroller in a live frame: its type, pose, EMF tracking values and
    /// status flags (see <see cref="MCUSensorStatusFlags"/>).</summary>
    public interface IMCUSensorData {
        byte sensorType { get; }
        byte statusFlags { get; }
        Vector3 position { get; }
        Quaternion rotation { get; }
        float RelativeEmfResidual { get; }
        bool isOffline { get; }
    }
}
