/*
 * Number of assets for one team, keyed by team_id in JSON.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
	public class RmpTeamAssetCount
	{
		[JsonProperty("team_id")]
		public TeamId team_id { get; set; }
		public int asset_count { get; set; }
	}
}
