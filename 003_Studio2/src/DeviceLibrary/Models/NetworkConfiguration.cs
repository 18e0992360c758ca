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
        private IPAddress _receiverIp, _deviceIp, _gatewayIp;
        /// <summary>An address not yet set reads as 0.0.0.0 (IPAddress.Any), as the Wi-Fi panel shows and checks it.</summary>
        public IPAddress ReceiverIp { get => _receiverIp ?? IPAddress.Any; set => _receiverIp = value; }
        public IPAddress DeviceIp { get => _deviceIp ?? IPAddress.Any; set => _deviceIp = value; }
        public IPAddress GatewayIp { get => _gatewayIp ?? IPAddress.Any; set => _gatewayIp = value; }
    }
}
