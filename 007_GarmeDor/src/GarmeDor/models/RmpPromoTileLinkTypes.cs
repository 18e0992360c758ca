using System.ComponentModel;

namespace GarmeDor.models
{
	/// <summary>Where a promo tile's Link leads: a web page, or a place inside Studio ("studio/dashboard/...", "studio/helparticles/...").</summary>
	public enum RmpPromoTileLinkTypes
	{
		ExternalWebsite,
		[Description("studio/")] StudioInternal,
		[Description("studio/")] Deeplink = StudioInternal,
	}
}
