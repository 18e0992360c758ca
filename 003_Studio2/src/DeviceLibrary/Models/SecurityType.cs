/*
 * The security kinds a Wi-Fi network can have, each with the label the interface shows through its
 * Description.
 */
using System.ComponentModel;

namespace DeviceLibrary.Models
{
    /// <summary>The security of a Wi-Fi network.</summary>
    public enum SecurityType
    {
        [Description("Open")] NO_SECURITY = 0,
        [Description("WPA")] WPA = 1,
        [Description("WPA2")] WPA2 = 2,
        [Description("WPA/WPA2 mixed")] WPA_WPA2_MIXED = 3,
    }
}
