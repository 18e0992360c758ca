/*
 * Shared base for data transfer objects received from the server. Each property binds to a
 * snake_case JSON key, and the two time fields pass through TimestampConverter into longs.
 * RmpProjectWithScenesDTO extends it, and RmpProject.FromDTO copies these values into a live
 * model.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;
using GarmeDorUtil.Extensions;

namespace GarmeDor.models
{
	public abstract class RmpObjectBaseDTO
	{
		[JsonProperty("team_id")]
		public TeamId TeamId { get; set; }
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("operation")]
		public string Operation { get; set; }

		[JsonProperty("last_modified")]
		[JsonConverter(typeof(TimestampConverter))]
		public long LastModified { get; set; }

		[JsonProperty("created_at")]
		[JsonConverter(typeof(TimestampConverter))]
		public long CreatedAt { get; set; }

		[JsonProperty("is_deleted")]
		public bool IsDeleted { get; set; }

		[JsonProperty("created_by")]
		public UserId CreatedBy { get; set; }
	}
}
