/*
 * Order record that lists purchased motion assets as item lines, with payment references and a
 * status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpOrder
    {
        public UserId user_id { get; set; }
        public TeamId team_id { get; set; }
        public string order_id { get; set; }
        public string invoice_no { get; set; }
        public string payment_id { get; set; }
        public DateTime created_at { get; set; }
        public List<RmpMotionAsset> item_lines { get; set; }
        public DateTime updated_at { get; set; }        
        public RmpOrderStatus status { get; set; }

        /// <summary>
        /// Replaces item_lines with a new empty list and drops any lines it held, so callers can
        /// add to it without a null check.
        /// </summary>
        public void CreateItemLinesList()
        {
            item_lines = new List<RmpMotionAsset>();
        }
    }
}
