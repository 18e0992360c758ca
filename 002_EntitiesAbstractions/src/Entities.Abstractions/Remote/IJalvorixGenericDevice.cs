/*
 * Contract for a remote device peer. It exposes the peer's addresses, name, version, application
 * type, pairing state and id, and last keep-alive timestamp. It raises events across the pairing
 * lifecycle and on disconnect, and starts or undoes pairing asynchronously.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Entities.Abstractions.Remote {
	public interface IJalvorixGenericDevice {
		event EventHandler onDisconnect;
		event EventHandler<PairEventArgs> onDevicePaired;
		event EventHandler<PairEventArgs> onDevicePairRequestReceived;
		event EventHandler<PairEventArgs> onDevicePairRequestDenied;
		event EventHandler<PairEventArgs> onDeviceUnpaired;
		
		bool isPaired { get; }
		
		IPAddress endpointAddress { get; }
		string deviceName { get; }
		
		string versionString { get; }
		string ApplicationType { get; }
		IPEndPoint communicationEndpoint { get; }
		Guid pairId { get; }
		IPEndPoint pairCommunicationEndpoint { get; }
		Int64 lastKeepAliveTimestamp { get; }

		int jalvorixDeviceCommunicationPort { get; set; }
		Task StartPairRequest(string ip, string commandApiKey, string userId);
		Task UnPairDevice();
	}
}
