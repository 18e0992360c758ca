/*
 * Identifies one asset's changes by team, project, scene and asset ID, plus the timestamp of the
 * last sync.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpLoadAssetChangesInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public AssetId asset_id { get; set; }
        public long last_synced_timestamp { get; set; }
    }
}
