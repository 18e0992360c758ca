/*
 * Shopping cart for a user that holds motion assets as item lines, with an order_id reference,
 * timestamps and an active flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpCart
    {
        public UserId user_id { get; set; }
        public string cart_id { get; set; }
        public string order_id { get; set; }
        public DateTime created_at { get; set; }
        public List<RmpMotionAsset> item_lines { get; set; }
        public DateTime updated_at { get; set; }        
        public bool active { get; set; }
    }
}
