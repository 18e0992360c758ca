/*
 * Checks reachability by sending GET requests to one configured address. A first probe is awaited
 * at creation, then a background loop probes every IntervalSeconds until Dispose cancels it. Any
 * HTTP response counts as online; an empty URL, a request failure or a timeout counts as offline.
 * Only changes after the first probe are logged and raised through onInternetConnectivityChanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Jalvorix.Configuration;
using Serilog;

namespace StudioRuntimes.Managers
{
    /// <summary>Asks the configured backend address at an interval whether it answers; any HTTP answer is online.</summary>
    public class InternetConnectivityManager : IInternetConnectivityManager, IDisposable
    {
        public class Configuration
        {
            /// <summary>The address asked; by default the team API of the LocalHost environment.</summary>
            public string ProbeUrl { get; set; }
            public double IntervalSeconds { get; set; } = 10;
            public double TimeoutSeconds { get; set; } = 3;

            /// <summary>
            /// A missing section key falls back to the LocalHost team API address. If both are
            /// missing, ProbeUrl is null, which Probe treats as offline.
            /// </summary>
            public static Configuration Get(ISettings settings, string section) => new Configuration
            {
                ProbeUrl = settings.GetValue<string>(section + ".ProbeUrl") ?? settings.GetValue<string>("LocalHost.TeamApiUrl"),
                IntervalSeconds = settings.GetValue(section + ".IntervalSeconds", 10d),
                TimeoutSeconds = settings.GetValue(section + ".TimeoutSeconds", 3d),
            };
        }

        private readonly ILogger _logger;
        private readonly Configuration _configuration;
        private readonly HttpClient _httpClient;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public event EventHandler<bool> onInternetConnectivityChanged;

        public bool hasInternetConnectivity { get; private set; }

        private InternetConnectivityManager(ILogger logger, Configuration configuration)
        {
            _logger = logger.ForContext<InternetConnectivityManager>();
            _configuration = configuration;
            // The timeout applies to each request, so a slow answer surfaces as
            // TaskCanceledException and reads as offline.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(configuration.TimeoutSeconds) };
        }

        /// <summary>Probes once, then keeps probing in the background.</summary>
        public static async Task<IInternetConnectivityManager> CreateAndStartAsync(ILogger logger, Configuration configuration)
        {
            var manager = new InternetConnectivityManager(logger, configuration);
            // Set directly without raising the event, so subscribers added after creation must
            // read hasInternetConnectivity for the starting state.
            manager.hasInternetConnectivity = await manager.Probe();
            // Reading the exception in a fault-only continuation keeps a failed loop from leaving
            // an unobserved exception. Cancellation by Dispose ends the task as cancelled, so this
            // continuation does not run then.
            _ = manager.Loop().ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            return manager;
        }

        public async Task<bool> Probe()
        {
            if (string.IsNullOrEmpty(_configuration.ProbeUrl))
                return false;
            try
            {
                // Status codes are not checked: a 404 or 500 still shows the host answered.
                using var response = await _httpClient.GetAsync(_configuration.ProbeUrl, _stop.Token);
                return true;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return false;
            }
        }

        private async Task Loop()
        {
            while (!_stop.IsCancellationRequested)
            {
                // The token lets Dispose end the wait at once.
                await Task.Delay(TimeSpan.FromSeconds(_configuration.IntervalSeconds), _stop.Token);
                bool online = await Probe();
                if (online == hasInternetConnectivity)
                    continue;
                hasInternetConnectivity = online;
                _logger.Information("Internet connectivity changed: {Online}", online);
                onInternetConnectivityChanged?.Invoke(this, online);
            }
        }

        public void Dispose() => _stop.Cancel();
    }
}
