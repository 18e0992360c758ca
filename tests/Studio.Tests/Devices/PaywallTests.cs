/*
 * Checks the upsell modals against the signed-in team's plan. A free team gets "Upgrade now" and
 * is sent to its team settings. A team on the STARTER plan gets "Contact us" and the
 * plans-and-pricing article. Browsed captures what the actions print to Console.Out, so each
 * assertion checks the link opened.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Jalvorix.Smartsuit.Studio;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.Utilities;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The upsell modals over the signed-in team's plan, as the cloud stand-in answers it.</summary>
    public class PaywallTests : DevicesTestBase
    {
        [Fact]
        public async Task An_upgrade_box_opens_the_paywall_for_its_feature_and_a_free_team_is_sent_to_upgrade()
        {
            await Start();
            var paywall = View.Create<GenericPaywallFloatingPanel>();
            // The box is set up for the UDP trigger feature with a source tag. Opening it should
            // fill the paywall's title and description for that feature.
            var box = View.Create<UpgradeInfoBox>(b => b.SetValues(GenericPaywallTypes.UDP_TRIGGER_MESSAGE, "studio_settings"));

            box.OpenUpgradeModal();
            Assert.True(paywall.IsVisible);
            Assert.Equal("You don't have access to UDP Trigger Messages", paywall.TitleText);
            Assert.Equal("Upgrade now", paywall.ButtonText);
            Assert.StartsWith("UDP Trigger Messages is not available on the ", paywall.DescriptionText);

            // The upgrade link carries the selected team's id. Following it also closes the
            // paywall.
            Assert.Contains($"/teams/{Runtime.teamAPI.selectedTeamId.Value}/settings", Browsed(paywall.OpenUpgradePlanOrCustomPlanContact));
            Assert.False(paywall.IsVisible);
        }

        [Fact]
        public async Task A_team_on_a_paid_plan_is_offered_a_custom_plan_and_the_suit_modal_links_the_product()
        {
            await Start();
            // The plan is changed on the server after sign-in, so the teams are loaded again
            // before the paywall reads it.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = JObject.Parse("{\"plan\":\"STARTER\"}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            var paywall = View.Create<GenericPaywallFloatingPanel>();
            paywall.SetPaywallTypeAndOpen(GenericPaywallTypes.GENERIC, "header");
            Assert.Equal("Contact us", paywall.ButtonText);
            Assert.Contains(HelpArticles.PLANS_AND_PRICING.GetUrl(), Browsed(paywall.OpenUpgradePlanOrCustomPlanContact));

            var suit = View.Create<SmartsuitPro2RequiredFloatingPanel>();
            // The suit modal is opened by its floating panel identity rather than by a direct
            // call. The test then checks that Learn More both links out and closes it.
            FloatingPanel.Open(FloatingPanelIdentity.COMMERCIAL_FLOWS_SMARTSUIT_PRO_2_ADDON_MODAL);
            Assert.Contains("smartsuit-pro", Browsed(suit.OpenLearnMore));
            Assert.False(suit.IsVisible);
        }
    }
}
