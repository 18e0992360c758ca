/*
 * Reads single status bits from a sensor's statusFlags byte, each getter testing one
 * MCUSensorStatusFlags bit.
 */
namespace EntityTypes.LiveInputFrames {
    /// <summary>Reads the status bits of a sensor.</summary>
    public static class MCUSensorDataExtensions {
        /// <summary>
        /// Casts the byte to the flag enum and masks it; e.g. statusFlags 6 makes EmfSaturated and
        /// GyroscopeSaturated true and the other two false.
        /// </summary>
        private static bool Has(IMCUSensorData data, MCUSensorStatusFlags flag) => ((MCUSensorStatusFlags)data.statusFlags & flag) != 0;

        public static bool GetMagnetometerDisabled(this IMCUSensorData data) => Has(data, MCUSensorStatusFlags.MagnetometerDisabled);
        public static bool GetEmfSaturated(this IMCUSensorData data) => Has(data, MCUSensorStatusFlags.EmfSaturated);
        public static bool GetGyroscopeSaturated(this IMCUSensorData data) => Has(data, MCUSensorStatusFlags.GyroscopeSaturated);
        public static bool GetAccelerometerSaturated(this IMCUSensorData data) => Has(data, MCUSensorStatusFlags.AccelerometerSaturated);
    }
}
