namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>Which parts of a device a firmware update flashed.</summary>
    public struct UpdateFirmwareResult
    {
        public bool HubFirmwareUpdated { get; set; }
        public bool SensorFirmwareUpdated { get; set; }
    }
}
