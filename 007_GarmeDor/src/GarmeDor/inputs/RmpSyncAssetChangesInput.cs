/*
 * Sends changes for one asset, identified by team, project, scene and asset ID, together with the
 * last sync timestamp. It carries both an inline list of RmpAssetChangeInput items and a separate
 * URL string.
 */
using System.Collections.Generic;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpSyncAssetChangesInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public AssetId asset_id { get; set; }
        public long last_synced_timestamp { get; set; }
        public List<RmpAssetChangeInput> change_list { get; set; }
        public string changes_s3_url { get; set; }
    }
}
