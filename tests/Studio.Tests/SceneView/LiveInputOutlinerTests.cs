/*
 * Tests live input rows and pairing. The cases are a simulated suit paired to an actor from the
 * actor menu, a phone app face capture pairing on the free plan, and a suit row's rename, boost
 * mode and disconnect behaviour. Devices come from Connect with a SimulatedDeviceKind, and state
 * is checked both on the outliner rows and on the simulated device object. Until is used for
 * device-side changes such as the name and boost mode, which are awaited rather than read at once.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Entities.Components;
using GarmeDor.models.assets;
using Jalvorix.Smartsuit.Studio;
using Stubs.DeviceService;
using Studio2.Scripts.UI.MessageBox;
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
            // The live input is renamed first and the test waits for the device to report the new
            // name. The pair submenu is then chosen by the updated display name.
            input.RequestRename("Stage");
            await Until(() => suit.Name == "Stage");

            Choose(row, "Pair with live input", input.displayName);
            Assert.True(row.IsBodyPaired);
            Assert.Equal(input.displayName, row.PairedBodyName);
            var colour = actor.GetComponent<NewtonComponent>().actorProfileComponent.color;
            // The ring LED must carry the actor colour converted from 0–1 floats to bytes by a
            // truncating cast, for example r = 0.5 gives 127.5, which becomes 127.
            Assert.Equal(((byte)(colour.r * 255), (byte)(colour.g * 255), (byte)(colour.b * 255)), suit.RingLed);

            Choose(row, "Unpair live input", row.PairedBodyName);
            Assert.False(row.IsBodyPaired);
            // Unpairing turns the ring LED to all zeros.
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

            // On the free plan this choice opens the paywall instead, with the title compared
            // ignoring case, and no face pairing is made.
            Choose(row, "Pair with live input", Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single().displayName);
            Assert.True(paywall.IsVisible);
            Assert.Equal("You don't have access to face capture", paywall.GetTitleText(), ignoreCase: true);
            Assert.False(row.IsFacePaired);
        }
    
        [Fact]
        public async Task A_suit_row_is_live_renames_the_suit_refusing_a_too_long_name_switches_boost_mode_and_goes_dark_when_the_suit_goes()
        {
            // Event tracking starts before the scene opens, so the device_renamed event is stored
            // and can be counted at the end.
            var events = TrackEvents();
            await OpenScene();
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit A");
            var row = Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single();
            Assert.True(row.IsLive);

            Choose(row, "Rename");
            Assert.True(row.IsBeingRenamed);
            // A name that is too long is refused: once saving ends, the device keeps its old name
            // and an error popup shows the update failure.
            row.RequestRename("A name far too long for a suit");
            await Until(() => !row.IsSavingNewName);
            Assert.Equal("Suit A", suit.Name);
            var error = FloatingPanel.Get<ErrorPopupPanel>(FloatingPanelIdentity.MESSAGE_BOX);
            Assert.Equal((true, "Failed to update the device name"), (error.IsVisible, error.ErrorTitle));
            Choose(row, "Rename");
            // A second rename with an accepted name succeeds. The row's display name only has to
            // start with it, and a single device_renamed event is stored across both attempts.
            row.RequestRename("Stage");
            await Until(() => row.displayName.StartsWith("Stage"));
            Assert.Equal("Stage", suit.Name);
            Assert.Single(events.ReadStored(), e => e.event_name == "device_renamed");

            Choose(row, "Enable boost mode");
            await Until(() => suit.BoostMode);
            Assert.True(suit.BoostMode);

            // Disconnecting through the device service and ticking once turns the row from live to
            // not live.
            DeviceService.Instance.Disconnect(suit.DeviceId);
            UnityEngine.PlayerLoop.Tick();
            Assert.False(row.IsLive);
        }
    }
}
