/*
 * Identifies a team and a cart for a checkout, along with a client string.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCheckoutInput {
        public TeamId team_id { get; set; }
        public string cart_id { get; set; }
        public string client { get; set; }
    }
}
