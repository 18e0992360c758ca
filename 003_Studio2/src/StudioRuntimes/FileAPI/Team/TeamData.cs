using Entities.Abstractions.Generics;
using JalvorixSession.models;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>What is known of the selected team.</summary>
    public class TeamData
    {
        public EventList<StudioUser> teamMembers { get; } = new EventList<StudioUser>();
    }
}
