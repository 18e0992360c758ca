/*
 * Top-up of a team's balance, with a payment intent reference, an integer USD amount, a status and
 * a creation time.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
	public class RmpTeamBalanceTopUp
	{
		public TeamId team_id { get; set; }
		public string payment_intent { get; set; }
		public int amount_usd { get; set; }
		public TopUpStatus status { get; set; }
		public long created_at { get; set; }
	}
}
