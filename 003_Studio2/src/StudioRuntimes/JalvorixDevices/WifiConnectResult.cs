using DeviceLibrary.Models;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>How far a device got with new Wi-Fi settings: onto the network, then through to the computer.</summary>
    public struct WifiConnectResult
    {
        public bool ConnectedToNetwork { get; set; }
        public bool ConnectedToComputer { get; set; }
        public NetworkConfiguration? AppliedConfig { get; set; }
    }
}
