/*
 * Asks about several textures of one asset by their IDs.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
	public class RmpTextureUrlInput {
		public TeamId team_id { get; set; }
		public AssetId asset_id { get; set; }
		public string[] texture_ids { get; set; }
    }
}
