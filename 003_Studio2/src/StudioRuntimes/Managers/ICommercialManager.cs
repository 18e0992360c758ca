using System;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's plan and what it entitles to.</summary>
    public interface ICommercialManager
    {
        event EventHandler<IPlanEntitlements> onSelectedTeamEntitlementsChanged;
        IPlanEntitlements GetSelectedTeamEntitlementsOrDefault();
    }
}
