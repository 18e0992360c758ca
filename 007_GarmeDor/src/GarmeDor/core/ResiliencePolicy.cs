using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace GarmeDor.core
{
	/// <summary>How a client retries a call that failed on the way (a Polly pipeline).</summary>
	public class ResiliencePolicy
	{
		private readonly ResiliencePipeline _pipeline;

		public ResiliencePolicy(ResiliencePipeline pipeline)
		{
			_pipeline = pipeline;
		}

		public Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> action, CancellationToken ct = default) =>
			_pipeline.ExecuteAsync(async token => await action(token), ct).AsTask();
	}
}
