/*
 * Follows recording from the presenter's side. With no pairing it is refused, and after pairing a
 * suit through the actor row's menu it is allowed. Hiding the paired actor refuses it again. A
 * record and stop then hides the outliner while the recording runs, shows it again afterwards, and
 * lists the take by name.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Components.Animation;
using Entities.Helper.Enums;
using EntityTypes;
using GarmeDor.models.assets;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class RecordingOutlinerTests : OutlinerTestBase
    {
        [Fact]
        public async Task Recording_waits_for_a_visible_paired_actor_hides_the_outliner_while_it_runs_and_lists_the_take()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // An actor with no paired live input keeps recording disallowed, and the presenter
            // gives a readable reason.
            Assert.Equal(RecordingAllowedStates.NO_PAIRED_LIVE_INPUTS, Presenter.RecordingAllowedState);
            Assert.Equal("No live input devices paired to an Actor", Presenter.GetRecordingAllowedStateDescription());

            Connect(SimulatedDeviceKind.Suit, "Suit A");
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            // The submenu item is found by the live input row's display name, so the test follows
            // whatever name the connected suit gets in the outliner.
            Choose(row, "Pair with live input", Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single().displayName);
            Assert.Equal(RecordingAllowedStates.ALLOWED, Presenter.RecordingAllowedState);
            // A hidden paired actor is not enough to record. Visibility is restored next so that
            // the recording can start.
            Presenter.SetEntityVisibilityState(actor.GetComponent<AnimatableComponent>(), EntityVisibilityState.Hide);
            Assert.Equal(RecordingAllowedStates.NO_VISIBLE_PAIRED_ENTITY, Presenter.RecordingAllowedState);
            Presenter.SetEntityVisibilityState(actor.GetComponent<AnimatableComponent>(), EntityVisibilityState.Default);

            Assert.True(await Presenter.RequestRecord(TimeLong.zero, "Take 7"));
            // While the recording runs, the outliner panel is hidden.
            Assert.False(Outliner.ShowPanel);
            await Presenter.RequestStopRecord(new TimeLong(2, 1f), null, false);
            UnityEngine.PlayerLoop.Tick();
            // The stop, followed by one frame, shows the outliner again with the new take as the
            // only clip row.
            Assert.True(Outliner.ShowPanel);
            Assert.Equal(new[] { "Take 7" }, Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Select(r => r.displayName));
        }
    }
}
