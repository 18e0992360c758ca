/*
 * Describes an update to one existing asset, located by its team, project, scene and asset IDs.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpAssetInput {
		public TeamId team_id { get; set; }
		public ProjectId project_id { get; set; }
		public SceneId scene_id { get; set; }
		public AssetId asset_id { get; set; }
		public string name { get; set;}
		/// <summary>
		/// The reference, take metadata, clip subtype, type and event properties are all passed as
		/// plain strings, so their format is set wherever the strings are built. The folder appears
		/// both as a path string and as a FolderId, and timestamps are longs.
		/// </summary>
		public string scene_asset_reference { get; set; }
		public string take_metadata { get; set; }
		public string clip_subtype { get; set; }
		public string asset_type { get; set; }
		public string event_properties { get; set; }
		public string folder_path { get; set; }
		public bool is_deleted { get; set; }
		public FolderId folder_id { get; set; }
		public long created_at { get; set; }
		public long last_modified { get; set; }
	}
}
