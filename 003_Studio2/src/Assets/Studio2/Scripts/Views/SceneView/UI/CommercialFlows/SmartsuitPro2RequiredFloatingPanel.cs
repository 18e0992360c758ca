/*
 * A concrete paywall modal that fixes its modal type and a product-page learn-more link during the
 * base Awake. It registers under its own floating-panel identity; every button behavior comes from
 * PaywallModalBase.
 */
#nullable enable
using Jalvorix.Smartsuit.Studio;
using static Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows.PaywallModalType;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public class SmartsuitPro2RequiredFloatingPanel : PaywallModalBase
    {
        protected override void SetPaywallModalType()
        {
            PaywallModalType = SMARTSUIT_PRO_II_NEEDED;
        }

        protected override void SetLearnMoreLink()
        {
            // A non-empty link, so OpenLearnMore never falls back to the default.
            LearnMoreLink = "https://www.jalvorix.com/products/smartsuit-pro";
        }

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.COMMERCIAL_FLOWS_SMARTSUIT_PRO_2_ADDON_MODAL;
    }


}
