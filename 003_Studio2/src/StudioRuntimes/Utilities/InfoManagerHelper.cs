using System;
using Entities.Extensions;
using GarmeDor.models;

namespace StudioRuntimes.Utilities
{
	/// <summary>Reads the info content (promo tiles) the InfoManager serves.</summary>
	public static class InfoManagerHelper
	{
		/// <summary>A link starting with the Studio-internal prefix is a deeplink; any other link leads to a web page.</summary>
		public static RmpPromoTileLinkTypes GetLinkType(this RmpPromoTile tile)
		{
			return tile.Link != null && tile.Link.StartsWith(RmpPromoTileLinkTypes.StudioInternal.GetDescription(), StringComparison.Ordinal)
				? RmpPromoTileLinkTypes.StudioInternal
				: RmpPromoTileLinkTypes.ExternalWebsite;
		}
	}
}
