using Entities.Abstractions.Generics;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The teams the signed-in user belongs to.</summary>
    public class RootData
    {
        /// <summary>
        /// Getter only: one list for the object's lifetime, so views that follow it see every
        /// change.
        /// </summary>
        public EventList<RmpTeam> teams { get; } = new EventList<RmpTeam>();
    }
}
