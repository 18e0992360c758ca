using Entities.JalvorixCaptureTools.SensorHub.Smartglove;

namespace Entities.Components.LiveInput {
    /// <summary>What a glove sensor measures, by its MCU sensor type: the finger and wrist sensors give orientations
    /// relative to the hand; the coil sensor's orientation and position are absolute, in the Coil Pro's field.</summary>
    public enum SensorType : byte {
        RELATIVE_ORIENTATION = SmartgloveMCUSensorName.Wrist,
        ABSOLUTE_ORIENTATION = SmartgloveMCUSensorName.Coil,
    }
}
