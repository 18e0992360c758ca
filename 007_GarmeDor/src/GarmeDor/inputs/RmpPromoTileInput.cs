/*
 * Asks for promo tiles for a team, passing the caller's UTC offset as an integer.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpPromoTileInput {
        public TeamId team_id { get; set; }
        public int utc_offset { get; set; }
    }
}
