/*
 * Tracks the plan entitlements of whichever team TeamAPI reports as selected. Each team change
 * rebuilds them from that team's licence and from the set of teams whose trial was rejected, then
 * raises onSelectedTeamEntitlementsChanged. It also moves the asset-event subscription to the new
 * team. Because the handler is attached in the constructor, only team changes after construction
 * are seen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Helper;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's plan entitlements, from the licence the team API lists with the team. A team with
    /// no licence has the free plan's entitlements.</summary>
    public class CommercialManager : ICommercialManager
    {
        private readonly TeamApi _teamApi;
        private readonly TeamAPI _teamAPI;
        private readonly AuthEnvironment _environment;
        /// <summary>
        /// Teams marked through MarkTrialRejected; the set is kept for the manager's lifetime and
        /// never emptied.
        /// </summary>
        private readonly HashSet<TeamId> _rejectedTrials = new HashSet<TeamId>();
        /// <summary>
        /// Null until the first team change; until then, GetSelectedTeamEntitlementsOrDefault falls
        /// back to entitlements built from no licence.
        /// </summary>
        private IPlanEntitlements _selected;
        private TeamId _assetEventsTeam;

        public event EventHandler<IPlanEntitlements> onSelectedTeamEntitlementsChanged;
        public event EventHandler onAssetChanged;

        /// <summary>Public test builds run against the DevRelease backend.</summary>
        public bool IsPublicTestEnvironment => _environment == AuthEnvironment.DevRelease;

        public CommercialManager(TeamApi teamApi, TeamAPI teamAPI, AuthEnvironment environment)
        {
            _teamApi = teamApi;
            _teamAPI = teamAPI;
            _environment = environment;
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
        }

        public IPlanEntitlements GetSelectedTeamEntitlementsOrDefault() => _selected ?? new TeamPlanEntitlements(null, false);

        /// <summary>
        /// Built fresh on each call and ignores rejected trials, since false is passed whatever the
        /// set holds.
        /// </summary>
        public RmpPlanType GetTeamStudioPlanType(TeamId teamId) => new TeamPlanEntitlements(_teamAPI.GetTeam(teamId)?.TeamLicense, false).PlanType;

        public Task<RmpTeamAssetCount> GetTeamAssetCount(TeamId teamId) => _teamApi.GetTeamAssetsCount(teamId);

        public void MarkTrialRejected(TeamId teamId)
        {
            _rejectedTrials.Add(teamId);
            // Only the selected team needs its entitlements rebuilt now; other teams pick up the
            // mark when they are next selected.
            if (teamId == _teamAPI.selectedTeamId)
                Select(_teamAPI.GetTeam(teamId));
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs e)
        {
            Select(e.Team);
            if (_assetEventsTeam != null)
                _teamApi.UnsubscribeToAssetEvents(_assetEventsTeam);
            _assetEventsTeam = e.Team?.team_id;
            // The subscription is started without being awaited; a null team leaves no
            // subscription.
            if (_assetEventsTeam != null)
                _teamApi.SubscribeToAssetEvents(_assetEventsTeam, _ => onAssetChanged?.Invoke(this, EventArgs.Empty)).FireAndForgetExecute();
        }

        private void Select(RmpTeam team)
        {
            _selected = new TeamPlanEntitlements(team?.TeamLicense, team != null && _rejectedTrials.Contains(team.team_id));
            onSelectedTeamEntitlementsChanged?.Invoke(this, _selected);
        }
    }
}
