using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Entities.Connection {
    /// <summary>The local network as the device Wi-Fi settings see it: IPv4 addresses on /24 subnets, the ports a
    /// receiver may listen on, and this machine's MAC.</summary>
    public static class NetworkHelper {
        private const int MIN_PORT = 1024;
        private const int MAX_PORT = 65535;
        private static readonly Random s_random = new();

        public static int GetMinPortValue() => MIN_PORT;

        public static int GetMaxPortValue() => MAX_PORT;

        public static bool IsPortInValidRange(int port) => port >= MIN_PORT && port <= MAX_PORT;

        private static IEnumerable<NetworkInterface> UpInterfaces() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        /// <summary>The IPv4 addresses of the interfaces that are up, loopback excluded.</summary>
        public static IEnumerable<IPAddress> GetAllLocalIPv4() =>
            UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address).Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();

        /// <summary>Whether two IPv4 addresses share their first three bytes (one /24 subnet).</summary>
        public static bool SameSubnetAs(IPAddress a, IPAddress b) {
            if (a == null || b == null || a.AddressFamily != AddressFamily.InterNetwork || b.AddressFamily != AddressFamily.InterNetwork)
                return false;
            return a.GetAddressBytes().Take(3).SequenceEqual(b.GetAddressBytes().Take(3));
        }

        private static IPAddress OnSubnet(IPAddress ip, int host) {
            var bytes = ip.GetAddressBytes();
            bytes[3] = (byte)host;
            return new IPAddress(bytes);
        }

        /// <summary>The usual gateway of an address's subnet: host 1.</summary>
        public static IPAddress GetDefaultGatewayIPAddress(IPAddress ip) => OnSubnet(ip, 1);

        /// <summary>A host on the subnet to use when no free one was found: 200, or 201 when 200 is the given address.</summary>
        public static IPAddress GetFallbackHostValueOnSubnet(IPAddress ip) => OnSubnet(ip, ip.GetAddressBytes()[3] == 200 ? 201 : 200);

        /// <summary>A random host in [hostMin, hostMax) on the subnet of currentIP that does not answer a ping;
        /// tries attempts times, waiting delayMs between tries, and throws when all are taken.</summary>
        public static async Task<IPAddress> GetRandomAvailableIPAddressOnSubnet(IPAddress currentIP, int attempts, int delayMs, int hostMin, int hostMax) {
            using var ping = new Ping();
            for (var attempt = 0; attempt < attempts; attempt++) {
                var candidate = OnSubnet(currentIP, s_random.Next(hostMin, Math.Min(hostMax, 255)));
                if (!candidate.Equals(currentIP) && !GetAllLocalIPv4().Contains(candidate)) {
                    var reply = await ping.SendPingAsync(candidate, 500);
                    if (reply.Status != IPStatus.Success)
                        return candidate;
                }
                await Task.Delay(delayMs);
            }
            throw new InvalidOperationException($"No free address found on the subnet of {currentIP} after {attempts} attempts.");
        }

        /// <summary>The MAC of the first Ethernet (else any) interface that is up and has a gateway, as "AA:BB:CC:DD:EE:FF";
        /// empty when there is none.</summary>
        public static string GetMostReliableMAC() {
            var candidates = UpInterfaces().Where(n => n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count > 0)
                .ThenByDescending(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            var mac = candidates.FirstOrDefault()?.GetPhysicalAddress().GetAddressBytes();
            return mac == null ? "" : string.Join(":", mac.Select(b => b.ToString("X2")));
        }
    }
}
