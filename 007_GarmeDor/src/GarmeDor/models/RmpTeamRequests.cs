/*
 * Request data that names the user, team and device to revoke, with a time.
 */
using System;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
	public class RmpRevokeDeviceRequest
	{
		public UserId user_id { get; set; }
		public TeamId team_id { get; set; }
		public string device_id { get; set; }
		public DateTime time { get; set; }
	}
}
