/*
 * Checks the actor filters panel for an actor paired to live input. A suit-type simulated device
 * is connected and paired through the actor row's menu, and the actor is selected. The panel must
 * then show body filters and a treadmill filter that starts off and turns on when toggled.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using GarmeDor.models.assets;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class ActorFiltersTests : OutlinerTestBase
    {
        ActorFiltersSettingsView filters;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            filters = View.Create<ActorFiltersSettingsView>();
        }

        [Fact]
        public async Task A_selected_live_actor_shows_its_body_filters_and_toggling_the_treadmill_filter_sets_it_on_the_live_clip()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Connect(SimulatedDeviceKind.Suit, "Suit A");
            Choose(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single(), "Pair with live input", Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single().displayName);
            Presenter.SelectSceneItem(actor);

            filters.UpdateContent();
            Assert.True(filters.AreBodyFiltersVisible);
            Assert.True(filters.IsTreadmillFilterAvailable);
            // This is the precondition for the toggle check: the treadmill filter starts disabled,
            // so the later true can only come from ToggleTreadmillFilter.
            Assert.False(filters.IsTreadmillFilterEnabled);
            filters.ToggleTreadmillFilter();
            // UpdateContent is called again after the toggle, so the enabled flag is read from
            // refreshed content rather than the pre-toggle state.
            filters.UpdateContent();
            Assert.True(filters.IsTreadmillFilterEnabled);
        }
    }
}
