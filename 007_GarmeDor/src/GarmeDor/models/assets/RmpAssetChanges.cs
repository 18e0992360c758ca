/*
 * Holds one scene asset's change list together with last_server_ts and changes_s3_url.
 */
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.assets
{
	public class RmpAssetChanges
	{
		public SceneId scene_id { get; set; }
		public AssetId asset_id { get; set; }
		public long last_server_ts { get; set; }
		public List<RmpAssetChange> change_list { get; set; }
		public string changes_s3_url { get; set; }
	}
}
