using System.Numerics;

namespace EntityTypes.LiveInputFrames {
    /// <summary>One sensor of a device's microcontroller in a live frame: its pose and its EMF tracking state.</summary>
    public interface IMCUSensorData {
        int sensorId { get; }
        Vector3 position { get; }
        Quaternion rotation { get; }
        float RelativeEmfResidual { get; }
        bool IsEMFSaturated { get; }
        bool isOffline { get; }
    }
}
