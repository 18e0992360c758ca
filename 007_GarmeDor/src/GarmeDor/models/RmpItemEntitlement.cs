/*
 * Entitlement of a user or team to a purchased item, with the raw status string also exposed as an
 * enum.
 */
using System;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpItemEntitlement
    {
        public UserId user_id { get; set; }
        public TeamId team_id { get; set; }
        public string item_id { get; set; }
        public string order_id { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public string status { get; set; }

        public RmpEntitlementStatus EntitlementStatus
        {
            get
            {
                // Matching is exact and case-sensitive. "PAID" gives PAID, while "paid", null or
                // any other text gives NONE.
                switch (status)
                {
                    case "PAID": return RmpEntitlementStatus.PAID;
                    case "REFUNDED": return RmpEntitlementStatus.REFUNDED;
                    default: return RmpEntitlementStatus.NONE;
                }
            }
        }
    }
}
