using System;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models.assets
{
	/// <summary>An asset of a scene (or of the team when it has no scene), with the fields of TeamSchema's ASSET_FIELDS.</summary>
	public class RmpAsset : RmpSceneAssetBase
	{
		public string asset_reference { get; set; }
		public string scene_asset_reference { get; set; }
		public string asset_type { get; set; }
		public string asset_subtype { get; set; }
		public string clip_subtype { get; set; }
		[JsonConverter(typeof(TimestampConverter))]
		public long file_last_modified { get; set; }
		public string folder_path { get; set; }
		public FolderId folder_id { get; set; }
		public string take_metadata { get; set; }
		public long server_sync_ts { get; set; }
		public string temp_id { get; set; }

		[JsonIgnore]
		public RmpAssetType AssetType => Parse(asset_type, RmpAssetType.NONE);

		[JsonIgnore]
		public RmpClipSubType ClipSubType => Parse(clip_subtype, RmpClipSubType.Undefined);

		/// <summary>Matches the server's spelling ("IMPORTED_CHARACTER", "CLIP_GROUP") to a member, ignoring case and underscores.</summary>
		private static T Parse<T>(string value, T fallback) where T : struct, Enum
		{
			if (string.IsNullOrEmpty(value))
			{
				return fallback;
			}
			var wanted = value.Replace("_", "");
			foreach (var name in Enum.GetNames(typeof(T)))
			{
				if (string.Equals(name.Replace("_", ""), wanted, StringComparison.OrdinalIgnoreCase))
				{
					return Enum.Parse<T>(name);
				}
			}
			return fallback;
		}
	}
}
