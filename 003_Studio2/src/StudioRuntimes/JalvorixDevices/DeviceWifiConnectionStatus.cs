namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>Steps of sending Wi-Fi settings to a device and its joining the network.</summary>
    public enum DeviceWifiConnectionStatus
    {
        Disconnected,
        Scanning,
        Contacting,
        Connecting,
        Connected,
        Failed,
        Invalid,
    }
}
