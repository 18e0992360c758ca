/*
 * Opens a scene holding a default person asset, then builds the add-component popup and its list
 * of component type rows. It checks that Camera is listed and that choosing the Light entry with
 * no actor selected adds nothing but closes the popup. It then checks that adding the entry's
 * component straight to the actor works and that one scene undo takes it off again.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Entities.Components;
using GarmeDor.models.assets;
using Jalvorix.Smartsuit.Studio;
using Studio.Tests.Support;
using Studio2.Scripts.Views.AddComponentPopupView.UI;
using Xunit;

namespace Studio.Tests.Managers
{
    public class AddComponentTests : SceneTestBase
    {
        [Fact]
        public async Task The_add_component_popup_lists_the_component_types_and_adds_one_through_the_scene_undoably()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var popup = View.Create<AddComponentPopupPanel>();
            FloatingPanel.Open(FloatingPanelIdentity.ADD_COMPONENT_POPUP_VIEW);
            // The row prefab gets the entry component and its hover option here, with the option
            // put into the entry's private field, so every row the list makes from that prefab
            // carries both.
            var list = View.Create<AddComponentPopupInstancer>(m =>
            {
                var row = m.GetPrefabSource();
                Scene.Set(row.AddComponent<AddComponentTypeEntry>(), "hoverinDropdownOption", row.AddComponent<HoveringDropdownOption>());
            });
            var entries = list.GetComponentsInChildren<AddComponentTypeEntry>();
            Assert.Contains("Camera", entries.Select(e => e.Name));

            var light = entries.Single(e => e.Name == "Light");
            light.AddComponentToEntity(); // no actor of a clip selected: nothing is added, the popup closes
            Assert.Null(actor.GetComponent<LightComponent>());
            Assert.False(popup.IsVisible);

            light.value.AddTo(actor); // what the entry does for the selected actor
            Assert.NotNull(actor.GetComponent<LightComponent>());
            ActiveScene.Undo();
            Assert.Null(actor.GetComponent<LightComponent>());
        }
    }
}
