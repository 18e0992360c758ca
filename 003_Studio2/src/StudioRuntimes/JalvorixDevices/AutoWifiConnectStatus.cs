namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A step of an automatic Wi-Fi connect, reported as it goes.</summary>
    public struct AutoWifiConnectStatus
    {
        public DeviceWifiConnectionStatus Status { get; }
        public string CustomStatusText { get; }

        public AutoWifiConnectStatus(DeviceWifiConnectionStatus status, string customStatusText = null)
        {
            Status = status;
            CustomStatusText = customStatusText;
        }
    }
}
