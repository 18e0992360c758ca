namespace DeviceLibrary.Models
{
    /// <summary>The strength of a scanned Wi-Fi network's signal, as the icons show it.</summary>
    public enum WifiSignalStrengthType
    {
        NONE = 0,
        WEAK = 1,
        FAIR = 2,
        GOOD = 3,
        EXCELLENT = 4,
    }
}
