/*
 * Declares the reads on the selected team's plan: its entitlements, any team's plan type and asset
 * count, and whether this is a public test environment. It also declares the events raised when
 * entitlements or assets change.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's plan and what it entitles to.</summary>
    public interface ICommercialManager
    {
        event EventHandler<IPlanEntitlements> onSelectedTeamEntitlementsChanged;
        event EventHandler onAssetChanged;
        bool IsPublicTestEnvironment { get; }
        IPlanEntitlements GetSelectedTeamEntitlementsOrDefault();
        RmpPlanType GetTeamStudioPlanType(TeamId teamId);
        Task<RmpTeamAssetCount> GetTeamAssetCount(TeamId teamId);
    }
}
