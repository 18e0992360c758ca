using StudioRuntimes.JalvorixDevices;

namespace DeviceLibrary.Helpers
{
    /// <summary>The device names and connect/disconnect texts of JalvorixDeviceHelper, in the extension form the header's device views call.</summary>
    public static class JalvorixDeviceExtensions
    {
        public static string GetDeviceDisplayName(this IJalvorixDevice device, bool includeDeviceID) =>
            JalvorixDeviceHelper.GetDisplayName(device, null, includeDeviceID);

        public static string GetDeviceConnectionChangedMessage(this IJalvorixDevice device, bool added, ConnectionType connectionType) =>
            JalvorixDeviceHelper.GetDeviceConnectionChangedMessage(device.GetDeviceDisplayName(false), added, connectionType);
    }
}
