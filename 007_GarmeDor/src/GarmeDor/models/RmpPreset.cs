/*
 * Stored preset for a team or user, with its payload kept in preset_data as a string. It mirrors
 * the sync fields of RmpAssetBase without deriving from it, so it raises no update or deletion
 * events.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
	public class RmpPreset
	{
		[JsonProperty("preset_id")]
		public string preset_id { get; set; }

		[JsonProperty("team_id")]
		public TeamId team_id { get; set; }

		[JsonProperty("user_id")]
		public UserId user_id { get; set; }

		[JsonProperty("name")]
		public string name { get; set; }

		[JsonProperty("preset_data")]
		public string preset_data { get; set; }

		[JsonProperty("created_by")]
		public UserId created_by { get; set; }
		
		[JsonConverter(typeof(TimestampConverter))]
		public long created_at { get; set; }
		
		[JsonConverter(typeof(TimestampConverter))]
		public long last_modified { get; set; }
		
		public string operation { get; set; }
		
		/// <summary>
		/// Read and written as the enum name through StringEnumConverter.
		/// </summary>
		[JsonProperty("preset_type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public RmpPresetType PresetType { get; set; }
		
		[JsonProperty("is_deleted")]
		public bool is_deleted { get; set; }
		
		public long localSyncTimestamp { get; set; }
	}
}
