/*
 * Checks that the take details panel follows the world's active clip. After a clip group is made
 * active and a frame ticks, the panel shows the take's name and holds property entries. Once the
 * active clip is removed and another frame ticks, the name is null and no entries remain.
 */
using System.Linq;
using System.Threading.Tasks;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using GarmeDor.models.assets;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using Studio2.Scripts.Views.DetailsView.UI.TakeDetailsPanel;
using Xunit;

namespace Studio.Tests.UI
{
    public class TakeDetailsTests : UiTestBase
    {
        TakeDetailsPanel take;

        /// <summary>
        /// Before the scene opens, the panel's component manager (found even when inactive) gets
        /// its private prefabSource field set to a template object holding a
        /// StudioComponentPropertyEntry.
        /// </summary>
        protected override void BeforeSceneOpens() => take = View.Create<TakeDetailsPanel>(p =>
            Scene.Set(p.GetComponentInChildren<Studio2.Scripts.Views.DetailsView.StudioComponentManager>(true), "prefabSource", Template<StudioComponentPropertyEntry>()));

        [Fact]
        public async Task Opening_a_take_lists_its_properties_and_closing_it_clears_them()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var clip = new ActorClip("Take 1", actor.guid);
            // A single time-action layer gives the clip something for the panel to list.
            clip.AddLayer(new TimeActionInstanceLayer(new TimeAction(), new EntityTypes.TimeLong(1)));
            var player = new ClipGroup("Take 1", new[] { clip });
            ActiveScene.world.AddClipPlayer(player);
            // CreateClip must report success before the group is made active.
            Assert.True(await ActiveScene.CreateClip(clip));

            ActiveScene.world.SetActiveClip(player);
            // A player-loop tick runs between each change to the active clip and the checks on the
            // panel.
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal("Take 1", take.TakeName);
            Assert.NotEmpty(take.GetComponentsInChildren<StudioComponentPropertyEntry>());

            ActiveScene.world.RemoveActiveClip();
            UnityEngine.PlayerLoop.Tick();
            Assert.Null(take.TakeName);
            Assert.Empty(take.GetComponentsInChildren<StudioComponentPropertyEntry>());
        }
    }
}
