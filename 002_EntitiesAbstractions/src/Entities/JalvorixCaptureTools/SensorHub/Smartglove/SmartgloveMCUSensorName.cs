namespace Entities.JalvorixCaptureTools.SensorHub.Smartglove {
    /// <summary>The sensors of a Smartglove.</summary>
    public enum SmartgloveMCUSensorName {
        Wrist,
        Thumb,
        Index,
        Middle,
        Ring,
        Pinky,
        Coil
    }
}
