namespace DeviceLibrary
{
    /// <summary>What a device is doing, as its status colour shows it.</summary>
    public enum DeviceStatus
    {
        Connected,
        Disconnected,
        Error,
        UpdateAvailable,
        Updating,
        Loading,
        ERROR = Error,
    }
}
