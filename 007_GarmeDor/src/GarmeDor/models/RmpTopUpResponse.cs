/*
 * Reply to a top-up, with the top-up record, the team, a client secret and the resulting balance.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
	public class RmpTopUpResponse
	{
		public RmpTeamBalanceTopUp top_up { get; set; }
		public TeamId team_id { get; set; }
		public string client_secret { get; set; }
		public double new_balance_usd { get; set; }
	}
}
