/*
 * Carries the listed promo tiles as a List of RmpPromoTile.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListPromoTilesResponse {
		public List<RmpPromoTile> ListPromoTiles { get; set; }
	}
}
