/*
 * Exposes the user's teams and the selected one. SelectTeam switches the selection and raises
 * onTeamChanged, while GetTeam and GetTeamUsernameById look up teams and member names in the data
 * already loaded.
 */
using System;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The signed-in user's teams, the selected one and its members.</summary>
    public interface ITeamAPI
    {
        event EventHandler<TeamChangedEventArgs> onTeamChanged;
        TeamId selectedTeamId { get; }
        TeamData teamData { get; }
        RootData rootData { get; }
        EventList<StudioRuntimeTask> progressors { get; }
        Task SelectTeam(TeamId teamId);
        RmpTeam GetTeam(TeamId teamId);
        string GetTeamUsernameById(UserId userId);
    }
}
