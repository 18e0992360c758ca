/*
 * Loads the signed-in user's teams with their licences through GarmeDor's TeamApi into rootData,
 * picks one, and loads that team's members into teamData. LoadTeams replaces the team list and
 * then calls SelectTeam. SelectTeam must find the team in that list, queries the team's details
 * and raises onTeamChanged once the members are in place. Clear empties both lists without raising
 * any event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using JalvorixSession.models;
using Newtonsoft.Json.Linq;
using Serilog;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The signed-in user's teams with their licences, the selected team and its members, over GarmeDor's TeamApi.</summary>
    public class TeamAPI : ITeamAPI
    {
        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;

        public event EventHandler<TeamChangedEventArgs> onTeamChanged;

        public TeamId selectedTeamId { get; private set; }
        public TeamData teamData { get; } = new TeamData();
        public RootData rootData { get; } = new RootData();
        public EventList<StudioRuntimeTask> progressors { get; } = new EventList<StudioRuntimeTask>();

        public TeamAPI(ILogger logger, TeamApi teamApi)
        {
            _logger = logger.ForContext<TeamAPI>();
            _teamApi = teamApi;
        }

        /// <summary>Lists the user's teams and selects the last selected one (or the first).</summary>
        public async Task LoadTeams()
        {
            var response = await _teamApi.Query<JObject>(RmpSchema.Queries.ListMyTeamsWithLicenses, disable_cache: true);
            // A missing response, missing data or missing field all yield an empty list, so
            // LoadTeams then clears the teams and selects nothing.
            List<RmpTeam> teams = response?.Data?["listMyTeamsWithLicenses"]?.ToObject<List<RmpTeam>>() ?? new List<RmpTeam>();
            rootData.teams.Clear();
            // Deleted teams are dropped here, so GetTeam and SelectTeam cannot reach them.
            rootData.teams.AddRange(teams.Where(t => !t.deleted));

            // Prefers the team flagged as last selected, otherwise the first in the response's
            // order. With no teams nothing is selected and selectedTeamId keeps its previous
            // value.
            RmpTeam team = rootData.teams.FirstOrDefault(t => t.IsLastSelected) ?? rootData.teams.FirstOrDefault();
            if (team != null)
                await SelectTeam(team.team_id);
        }

        public async Task SelectTeam(TeamId teamId)
        {
            // Only teams already in rootData can be selected, so LoadTeams must run first. An
            // unknown id throws before any state changes.
            RmpTeam team = GetTeam(teamId) ?? throw new ArgumentException($"Not a team of the user: {teamId?.Value}");
            // Set before the member query, so while the query is awaited selectedTeamId already
            // names the new team while teamMembers still lists the old team's members.
            selectedTeamId = teamId;

            var response = await _teamApi.Query<JObject>(RmpSchema.Queries.GetTeamDetails, new { team_id = teamId.Value });
            List<RmpUser> users = response?.Data?["getTeamDetails"]?["users"]?.ToObject<List<RmpUser>>() ?? new List<RmpUser>();
            // Members are replaced, not merged; a failed or empty response leaves the list empty.
            teamData.teamMembers.Clear();
            foreach (RmpUser user in users)
                teamData.teamMembers.Add(new StudioUser(user));

            // Raised after the members are loaded, so handlers can already use teamData and
            // GetTeamUsernameById for the new team.
            onTeamChanged?.Invoke(this, new TeamChangedEventArgs(team));
        }

        public RmpTeam GetTeam(TeamId teamId) => rootData.teams.FirstOrDefault(t => t.team_id == teamId);

        /// <summary>
        /// Null when the user is not among the selected team's loaded members.
        /// </summary>
        public string GetTeamUsernameById(UserId userId) => teamData.teamMembers.FirstOrDefault(m => m.userId == userId)?.displayName;

        /// <summary>Forgets the teams of the user who signed out.</summary>
        public void Clear()
        {
            // No onTeamChanged is raised when the teams are forgotten.
            selectedTeamId = null;
            teamData.teamMembers.Clear();
            rootData.teams.Clear();
        }
    }
}
