/*
 * Describes an asset group within a team, project and scene. It carries the group's name, the IDs
 * of its member assets, a deletion flag, a temporary ID, full asset records to create, and a
 * last-modified time stored as a long.
 */
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpAssetGroupInput {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public string group_id { get; set; }
        public string name { get; set; }
        public AssetId[] asset_ids { get; set; }
        public bool is_deleted { get; set; }
        public string temp_id { get; set; }
        public RmpCreateAsset[] assets { get; set; }
        public long last_modified { get; set; }
    }
}
