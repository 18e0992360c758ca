/*
 * A smaller form of the asset group input. It has no asset_ids list, no temp_id and no
 * last_modified, so members can only be supplied as full RmpCreateAsset records.
 */
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpAssetGroupInputV2 {
        public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public string group_id { get; set; }
        public string name { get; set; }
        public bool is_deleted { get; set; }
        public RmpCreateAsset[] assets { get; set; }
    }
}
