/*
 * Identifies one asset by team, project, scene and asset ID, plus a change ID, for requesting an
 * upload URL.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpGetUploadUrlAssetChangesInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public AssetId asset_id { get; set; }
        public string change_id { get; set; }
	}
}
