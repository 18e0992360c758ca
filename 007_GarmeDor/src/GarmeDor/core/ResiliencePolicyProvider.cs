using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;

namespace GarmeDor.core
{
	public static class ResiliencePolicyProvider
	{
		private static readonly Lazy<ResiliencePolicy> s_appSyncPolicy = new Lazy<ResiliencePolicy>(() => new ResiliencePolicy(
			new ResiliencePipelineBuilder()
				.AddRetry(new RetryStrategyOptions
				{
					// Connection failures, server errors and timed-out requests; answers with GraphQL errors are not retried.
					ShouldHandle = new PredicateBuilder().Handle<HttpRequestException>().Handle<TaskCanceledException>(),
					MaxRetryAttempts = 3,
					Delay = TimeSpan.FromMilliseconds(200),
					BackoffType = DelayBackoffType.Exponential
				})
				.Build()));

		/// <summary>The retry policy the AppSync clients share.</summary>
		public static ResiliencePolicy GetSharedAppSyncPolicy() => s_appSyncPolicy.Value;
	}
}
