using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using GarmeDor.schemas;
using Newtonsoft.Json.Linq;
using Serilog;

namespace StudioRuntimes.Mixpanel
{
    /// <summary>Stores the analytics events in its folder and posts them to the backend (trackInMixpanel) at an
    /// interval, as soon as a user is signed in; what cannot be posted stays stored for the next try or run.</summary>
    public class MixpanelEventPersistenceSystem : IDisposable
    {
        /// <summary>The signed-in user's token, set by whoever signs in (the runtime factory).</summary>
        public static Func<string> AuthToken { get; set; }

        private readonly ILogger _logger;
        private readonly TeamApi _api;
        private readonly double _intervalMs;
        private readonly SemaphoreSlim _posting = new SemaphoreSlim(1, 1);
        private Timer _timer;

        public MixpanelEventProcessor processor { get; }
        public IMixpanelEventPublisher publisher => processor;

        public MixpanelEventPersistenceSystem(ILogger logger, string folder, AuthEnvironment environment, double intervalMs)
        {
            _logger = logger.ForContext<MixpanelEventPersistenceSystem>();
            _intervalMs = intervalMs;
            processor = new MixpanelEventProcessor(folder);
            _api = new TeamApi(logger, environment) { AuthToken = () => AuthToken?.Invoke() };
        }

        public Task SetupInstance()
        {
            _timer = new Timer(_ => (processor.listening ? TryPostAllStoredEvents(CancellationToken.None) : Task.CompletedTask).ContinueWith(t => t.Exception), null,
                TimeSpan.FromMilliseconds(_intervalMs), TimeSpan.FromMilliseconds(_intervalMs));
            return Task.CompletedTask;
        }

        /// <summary>Posts the stored events in order until one fails or the token is cancelled.</summary>
        public async Task TryPostAllStoredEvents(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(AuthToken?.Invoke()) || !await _posting.WaitAsync(0, cancellationToken))
                return;
            try
            {
                List<RmpMixpanelInput> events = processor.ReadStored();
                int posted = 0;
                foreach (RmpMixpanelInput input in events)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    var response = await _api.Mutation<JObject>(RmpSchema.Mutations.TrackInMixpanel, new { input });
                    if (response == null)
                        break;
                    posted++;
                }
                if (posted > 0)
                    processor.RemoveStored(posted);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Posting analytics events failed");
            }
            finally
            {
                _posting.Release();
            }
        }

        public void Dispose() => _timer?.Dispose();
    }
}
