/*
 * One network that a device's Wi-Fi scan found, with its security, band and signal strength.
 */
using Entities.Extensions;

namespace DeviceLibrary.Models
{
    /// <summary>A Wi-Fi network a device found when scanning.</summary>
    public struct WifiScanData
    {
        public string SSID { get; set; }
        public SecurityType SecurityType { get; set; }
        public RsiBandType RsiBand { get; set; }
        public WifiSignalStrengthType SignalStrength { get; set; }

        /// <summary>
        /// Joins the network name with the band's description, e.g. "Home (5 GHz)".
        /// </summary>
        public string GetDisplayName() => $"{SSID} ({RsiBand.GetDescription()})";
    }
}
