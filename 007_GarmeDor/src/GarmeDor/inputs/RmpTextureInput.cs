/*
 * Describes a texture attached to an asset in a scene: its texture ID, name and MD5 string, plus
 * timestamps, creator and a deletion flag.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpTextureInput {
    	public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public AssetId asset_id { get; set; }
        public string texture_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The checksum is passed as a string, and its encoding is set wherever that string is
        /// built.
        /// </summary>
        public string md5 { get; set; }
        public long last_modified { get; set; }
        public UserId created_by { get; set; }
        public long created_at { get; set; }
        public bool is_deleted { get; set; }
    }
}
