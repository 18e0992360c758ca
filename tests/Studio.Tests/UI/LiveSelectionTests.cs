/*
 * Tests how the action details panel and the add-component popup follow scene selection. Before
 * the scene opens, the row prefab is placed under an inactive assets object and the details panel
 * is created with it. Each test destroys that object when it finishes.
 */
using System.Linq;
using System.Threading.Tasks;
using GarmeDor.models.assets;
using Studio.Tests.SceneView;
using Studio2.Scripts.Views.AddComponentPopupView.UI;
using Studio2.Scripts.Views.DetailsView;
using Studio2.Scripts.Views.DetailsView.UI.ActionDetailsPanel;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using Stubs.DeviceService;
using UnityEngine;
using Xunit;

namespace Studio.Tests.UI
{
    public class LiveSelectionTests : OutlinerTestBase
    {
        /// <summary>
        /// Created in BeforeSceneOpens and shared by both tests.
        /// </summary>
        ActionDetailsPanel details;
        readonly GameObject assets = new GameObject("assets");

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            // An inactive parent keeps the prefab objects out of the active scene.
            assets.SetActive(false);
            var rowPrefab = new GameObject("prefabSource", typeof(RectTransform));
            rowPrefab.transform.SetParent(assets.transform);
            rowPrefab.AddComponent<StudioComponentPropertyEntry>();
            details = View.Create<ActionDetailsPanel>(p => Scene.Set(p.GetComponentInChildren<StudioComponentManager>(true), "prefabSource", rowPrefab));
        }

        StudioComponentPropertyEntry[] Rows()
        {
            // Ticks first so that rows from the previous selection are gone before counting.
            PlayerLoop.Tick();
            return details.GetComponentsInChildren<StudioComponentPropertyEntry>();
        }

        [Fact]
        public async Task Selecting_a_live_input_shows_its_action_details_and_selecting_an_actor_clears_them()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // Connecting the simulated suit gives exactly one live action, which Single checks.
            Connect(SimulatedDeviceKind.Suit, "Suit A");
            var live = ActiveScene.world.animation.sceneLiveActions.Single();

            // A live input is selected through the scene item that the live input handler maps to
            // it.
            Presenter.SelectSceneItem(Presenter.LiveInputHandler.GetSceneItem(live));
            Assert.Equal(live.name, details.ActionName);
            Assert.NotEmpty(Rows());

            // Selecting an actor clears the action name and removes every row.
            Presenter.SelectSceneItem(actor);
            Assert.Null(details.ActionName);
            Assert.Empty(Rows());
            Object.DestroyImmediate(assets);
        }

        [Fact]
        public async Task Add_component_adds_the_chosen_component_to_the_selected_live_actor_as_an_undoable_step()
        {
            await OpenScene();
            var entry = new GameObject("prefabSource", typeof(RectTransform));
            entry.transform.SetParent(assets.transform);
            // The entry template needs its hovering dropdown option reference set.
            Scene.Set(entry.AddComponent<AddComponentTypeEntry>(), "hoverinDropdownOption", entry.AddComponent<Assets.Studio2.Scripts.UI.HoveringDropdownOption>());
            var popup = View.Create<AddComponentPopupPanel>(p => Scene.Set(p.gameObject.AddComponent<AddComponentPopupInstancer>(), "prefabSource", entry));
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            await RecordTake(actor);
            popup.OpenFloatingPanel();
            // A tick lets the popup instantiate its entries before they are looked up.
            PlayerLoop.Tick();
            Presenter.SelectSceneItem(actor);

            // Undo then removes the component again, which shows that adding it was one undoable
            // step.
            popup.GetComponentsInChildren<AddComponentTypeEntry>().Single(e => e.Name == "Light").AddComponentToEntity();
            Assert.NotNull(actor.GetComponent<Entities.Components.LightComponent>());
            ActiveScene.Undo();
            Assert.Null(actor.GetComponent<Entities.Components.LightComponent>());
            Object.DestroyImmediate(assets);
        }
    }
}
