/*
 * Wraps two token calls on top of the AppSync client, which is pointed at the environment's API
 * and realtime addresses and uses the shared retry policy. CreateRequestToken runs a mutation that
 * throws on GraphQL errors. The token-change subscription is keyed by its query text, so a
 * subscribe and an unsubscribe with the same requestId act on the same subscription.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.clients;
using GarmeDor.core;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.responses;
using GarmeDor.schemas;
using Serilog;

namespace GarmeDor
{
	/// <summary>The calls that need no signed-in user: the request token of a browser sign-in and its token change.</summary>
	public class RmpPublicApi : AppSyncClient
	{
		public RmpPublicApi(ILogger logger, AuthEnvironment env)
			: base(logger.ForContext<RmpPublicApi>(), JalvorixUrls.GetTeamApiUrl(env), JalvorixUrls.GetTeamApiRealTimeId(env), ResiliencePolicyProvider.GetSharedAppSyncPolicy())
		{
		}

		public async Task<RmpRequestTokenInfo> CreateRequestToken(string clientId)
		{
			var res = await Mutation<CreateRequestTokenResponse>(
				RmpSchema.Mutations.CreateRequestToken,
				new {
					client_id = clientId
				},
				throwOnError: true
			);
			return res.Data.CreateRequestToken;
		}

		public Task SubscribeToTokenChange(string requestId, Action<RmpRequestTokenInfo> handler)
		{
			return Subscribe<OnTokenChangeResponse>(
				RmpSchema.Subscriptions.OnTokenChange(requestId),
				response => handler(response.Data.OnTokenChange)
			);
		}

		public void UnsubscribeToTokenChange(string requestId)
		{
			Unsubscribe(RmpSchema.Subscriptions.OnTokenChange(requestId));
		}
	}
}
