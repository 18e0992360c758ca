/*
 * Registers this computer with the team by device id and name. On the first successful grant for a
 * given user, it subscribes to that user's device-access changes and to revoke requests addressed
 * to this device. Incoming notifications are filtered, so only those concerning this computer
 * raise events.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Entities.Connection;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using Newtonsoft.Json.Linq;
using Serilog;

namespace StudioRuntimes.Managers
{
    /// <summary>Keeps this computer among the user's devices of the selected team (the plan limits how many), and
    /// tells when another device took the access or the access of this one was revoked.</summary>
    public class DeviceLimitManager
    {
        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;
        /// <summary>
        /// The user the subscriptions were made for; repeated calls for the same user add no second
        /// pair of subscriptions.
        /// </summary>
        private UserId _userId;

        public event EventHandler<RmpUserDevices> onDeviceAccessChanges;
        public event EventHandler<RmpRevokeDeviceRequest> onRevokeDeviceRequest;

        public string deviceId { get; }
        public string deviceName { get; }

        public DeviceLimitManager(ILogger logger, TeamApi teamApi, string deviceId, string deviceName)
        {
            _logger = logger.ForContext<DeviceLimitManager>();
            _teamApi = teamApi;
            // A null or empty id falls back to the MAC address that NetworkHelper picks; a null
            // name falls back to the machine name.
            this.deviceId = string.IsNullOrEmpty(deviceId) ? NetworkHelper.GetMostReliableMAC() : deviceId;
            this.deviceName = deviceName ?? Environment.MachineName;
        }

        /// <summary>Asks access for this device in the team. Null when the team's device limit is reached.</summary>
        public async Task<RmpUserDevices> InvokeDeviceAccess(UserId userId, TeamId teamId)
        {
            var response = await _teamApi.Mutation<JObject>(RmpSchema.Mutations.InvokeDeviceAccess,
                new { team_id = teamId.Value, device_id = deviceId, device_name = deviceName });
            // Null when the response or its field is missing.
            RmpUserDevices devices = response?.Data?["invokeDeviceAccess"]?.ToObject<RmpUserDevices>();
            // Subscribing only after a successful grant means a refused request leaves no
            // subscriptions.
            if (devices != null && _userId != userId)
            {
                _userId = userId;
                await _teamApi.Subscribe<JObject>(RmpSchema.Subscriptions.OnChangedDeviceAccess(userId), r => OnDeviceAccessChanged(r.Data?["onChangedDeviceAccess"]));
                await _teamApi.Subscribe<JObject>(RmpSchema.Subscriptions.OnRevokeDeviceRequest(userId, deviceId), r => OnRevokeRequest(r.Data?["onRevokeDeviceRequest"]));
            }
            return devices;
        }

        public async Task RevokeDeviceAccess(TeamId teamId, string revokedDeviceId)
        {
            await _teamApi.Mutation<JObject>(RmpSchema.Mutations.RevokeDeviceAccess, new { team_id = teamId.Value, device_id = revokedDeviceId });
        }

        private void OnDeviceAccessChanged(JToken data)
        {
            RmpUserDevices devices = data?.ToObject<RmpUserDevices>();
            // Raises only when a device list arrives without this computer in it. An empty list
            // also raises, since All is true for it, while a null list does not.
            if (devices?.devices != null && devices.devices.All(d => d.device_id != deviceId))
                onDeviceAccessChanges?.Invoke(this, devices);
        }

        private void OnRevokeRequest(JToken data)
        {
            RmpRevokeDeviceRequest request = data?.ToObject<RmpRevokeDeviceRequest>();
            // Requests for other devices of the same user are ignored.
            if (request?.device_id == deviceId)
                onRevokeDeviceRequest?.Invoke(this, request);
        }
    }
}
