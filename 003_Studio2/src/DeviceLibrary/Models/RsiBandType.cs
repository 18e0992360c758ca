using System.ComponentModel;

namespace DeviceLibrary.Models
{
    /// <summary>The Wi-Fi frequency band a device's radio uses.</summary>
    public enum RsiBandType
    {
        [Description("2.4 GHz")] BAND_24GHz = 0,
        [Description("5 GHz")] BAND_5GHz = 1,
    }
}
