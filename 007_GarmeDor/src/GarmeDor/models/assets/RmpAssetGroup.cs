/*
 * Group of asset ids and assets whose ID property reads and writes group_id, so code using the
 * base ID sees the group id.
 */
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.assets
{
	/// <summary>A group of a scene's assets (TeamSchema's ASSET_GROUP_FIELDS).</summary>
	public class RmpAssetGroup : RmpSceneAssetBase
	{
		public string group_id { get; set; }
		public AssetId[] asset_ids { get; set; }
		public List<RmpAsset> assets { get; set; }

		public override string ID
		{
			get { return group_id; }
			set { group_id = value; }
		}
	}
}
