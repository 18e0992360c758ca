using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes.Managers
{
    /// <summary>The run's session with the backend: the analytics properties sent with changes, and trial requests.</summary>
    public class StudioSession
    {
        private readonly TeamApi _teamApi;
        private readonly CommercialManager _commercialManager;

        public string defaultEventProperties { get; private set; }

        public StudioSession(TeamApi teamApi, CommercialManager commercialManager)
        {
            _teamApi = teamApi;
            _commercialManager = commercialManager;
        }

        public void SetDefaultEventProperties(string eventProperties) => defaultEventProperties = eventProperties;

        /// <summary>Asks the backend to start the team's face capture trial; a refusal is kept in the team's entitlements.</summary>
        public async Task<RmpTrialSubscription> StartS2FCTrialSubscription(TeamId teamId)
        {
            var response = await _teamApi.Mutation<JObject>(RmpSchema.Mutations.StartS2TrialSubscriptions, new { team_id = teamId.Value });
            RmpTrialSubscription trial = response?.Data?["startS2TrialSubscriptions"]?.ToObject<RmpTrialSubscription>()
                ?? new RmpTrialSubscription { result = false, error_message = "No answer from the backend" };
            if (!trial.result)
                _commercialManager.MarkTrialRejected(teamId);
            return trial;
        }
    }
}
