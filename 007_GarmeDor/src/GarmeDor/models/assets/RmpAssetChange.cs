using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.assets
{
	/// <summary>One property change of a scene asset, as stored by the server.</summary>
	public class RmpAssetChange
	{
		public SceneId scene_id { get; set; }
		public AssetId asset_id { get; set; }
		public string id { get; set; }
		public int? index { get; set; }
		public long client_ts { get; set; }
		public long server_ts { get; set; }
		public UserId created_by { get; set; }
		public string property_path { get; set; }
		public string property_data { get; set; }
	}
}
