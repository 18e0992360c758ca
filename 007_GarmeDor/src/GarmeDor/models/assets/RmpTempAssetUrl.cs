namespace GarmeDor.models.assets
{
	/// <summary>Where to upload a new asset's file, in one piece or in parts.</summary>
	public class RmpTempAssetUrl
	{
		public string temp_id { get; set; }
		public string temp_asset_url { get; set; }
		public string multipart_key { get; set; }
		public string multipart_upload_id { get; set; }
		public string[] multipart_urls { get; set; }
	}
}
