using System;
using System.Net;

namespace DeviceLibrary.Models
{
    /// <summary>The Wi-Fi settings a device is given: the network to join and where it sends its data.</summary>
    [Serializable]
    public struct NetworkConfiguration
    {
        public string SSID { get; set; }
        public string ssid => SSID;
        public string Password { get; set; }
        public SecurityType SecurityType { get; set; }
        public RsiBandType RsiBand { get; set; }
        public DhcpMode DhcpMode { get; set; }
        public int ReceiverPort { get; set; }
        public IPAddress ReceiverIp { get; set; }
        public IPAddress DeviceIp { get; set; }
        public IPAddress GatewayIp { get; set; }
    }
}
