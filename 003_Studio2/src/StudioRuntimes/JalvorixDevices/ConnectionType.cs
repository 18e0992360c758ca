namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>How a device reaches Studio.</summary>
    public enum ConnectionType
    {
        None,
        USB,
        WiFi,
    }
}
