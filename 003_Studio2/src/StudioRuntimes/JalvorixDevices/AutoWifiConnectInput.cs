namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>What an automatic Wi-Fi connect needs from the user: the network, its password and the port the
    /// computer listens on; the addresses are worked out from the computer's own network.</summary>
    public class AutoWifiConnectInput
    {
        public string Ssid { get; }
        public string Password { get; }
        public int ReceiverPort { get; }

        public AutoWifiConnectInput(string ssid, string password, int receiverPort)
        {
            Ssid = ssid;
            Password = password;
            ReceiverPort = receiverPort;
        }
    }
}
