using System;
using Jalvorix.Smartsuit.Studio;

namespace StudioRuntimes.FileAPI.Team
{
    public static class CommercialManagerHelper
    {
        /// <summary>Whether the plan ends at a set date (it does not renew by itself).</summary>
        public static bool IsPlanExpiring(IPlanEntitlements entitlements, out DateTimeOffset expirationDate)
        {
            expirationDate = entitlements?.ExpiresAt is DateTime expiresAt ? new DateTimeOffset(expiresAt) : default;
            return entitlements?.ExpiresAt != null;
        }

        /// <summary>Whole days left until the plan expires (negative once it has expired); int.MaxValue when it does not expire.</summary>
        public static int GetPlanExpiringInDays(IPlanEntitlements entitlements)
        {
            if (!IsPlanExpiring(entitlements, out DateTimeOffset expirationDate))
                return int.MaxValue;
            return (int)Math.Floor((expirationDate - DateTimeOffset.UtcNow).TotalDays);
        }

        public static bool HasNoCreatorSeatsLimit(IPlanEntitlements entitlements) => entitlements.CreatorSeatsLimit <= 0;

        public static bool CanUpgradePlan(this IPlanEntitlements entitlements) => entitlements.PlanType == RmpPlanType.FREE;
    }
}
