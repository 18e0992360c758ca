using System;

namespace StudioRuntimes.FileAPI.Team
{
    public static class CommercialManagerHelper
    {
        /// <summary>Days left until the plan expires; -1 when it does not expire.</summary>
        public static int GetPlanExpiringInDays(IPlanEntitlements entitlements)
        {
            if (entitlements?.ExpiresAt == null)
                return -1;
            return Math.Max(0, (int)Math.Ceiling((entitlements.ExpiresAt.Value - DateTime.UtcNow).TotalDays));
        }
    }
}
