/*
 * Asks for a URL for one asset. The upload flag chooses the direction, and multipart describes a
 * split upload.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpAssetUrlInput {
		public TeamId team_id { get; set; }
		public ProjectId project_id { get; set; }
		public SceneId scene_id { get; set; }
		public AssetId asset_id { get; set; }
		public bool upload { get; set; }
		public RmpMultipartUrlInput multipart { get; set; }
	}
}
