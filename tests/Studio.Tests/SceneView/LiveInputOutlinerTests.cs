using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Entities.Components;
using GarmeDor.models.assets;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class LiveInputOutlinerTests : OutlinerTestBase
    {
        [Fact]
        public async Task Pairing_a_suit_from_the_actor_menu_shows_it_on_the_row_and_lights_the_suit_in_the_actor_colour_until_unpaired()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit A");
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            var input = Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single();

            Choose(row, "Pair with live input", "Suit A");
            Assert.True(row.IsBodyPaired);
            Assert.Equal(input.displayName, row.PairedBodyName);
            var colour = actor.GetComponent<NewtonComponent>().actorProfileComponent.color;
            Assert.Equal(((byte)(colour.r * 255), (byte)(colour.g * 255), (byte)(colour.b * 255)), suit.RingLed);

            Choose(row, "Unpair live input", row.PairedBodyName);
            Assert.False(row.IsBodyPaired);
            Assert.Equal(((byte)0, (byte)0, (byte)0), suit.RingLed);
        }

        [Fact]
        public async Task Pairing_face_capture_on_the_free_plan_opens_the_paywall_and_pairs_nothing()
        {
            await OpenScene();
            var paywall = View.Create<GenericPaywallFloatingPanel>();
            await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Connect(SimulatedDeviceKind.PhoneApp, "Phone");
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            Choose(row, "Pair with live input", "Phone");
            Assert.True(paywall.IsVisible);
            Assert.Equal("You don't have access to face capture", paywall.GetTitleText(), ignoreCase: true);
            Assert.False(row.IsFacePaired);
        }
    }
}
