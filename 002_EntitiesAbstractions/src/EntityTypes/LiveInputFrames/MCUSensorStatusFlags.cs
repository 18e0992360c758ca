using System;

namespace EntityTypes.LiveInputFrames {
    /// <summary>The status bits of an MCU sensor.</summary>
    [Flags]
    public enum MCUSensorStatusFlags : byte {
        None = 0,
        MagnetometerDisabled = 1,
        EmfSaturated = 2,
        GyroscopeSaturated = 4,
        AccelerometerSaturated = 8
    }
}
