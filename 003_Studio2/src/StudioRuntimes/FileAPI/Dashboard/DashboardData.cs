using Entities.Abstractions.Generics;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The projects of the selected team with their scenes.</summary>
    public class DashboardData
    {
        public EventList<RmpProject> projects { get; } = new EventList<RmpProject>();
        public EventList<RmpScene> scenes { get; } = new EventList<RmpScene>();
    }
}
