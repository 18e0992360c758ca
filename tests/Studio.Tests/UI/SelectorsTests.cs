/*
 * Checks the selector popups that detail fields open, with each one built in isolation. Each
 * panel's instancer is given an entry template from Template, and each field's
 * FloatingPanelHookOnRequest is given the identity of the panel it opens. GrabControl on the hook
 * opens that panel and fills its entries from the field's data. RequestSelect on an entry then
 * reports the value through the field's onPropertyValueChanged and closes the panel. Further tests
 * cover the add-component list, the root-entity picker, and running a component method on the
 * selected actor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Enumerators;
using Entities.ExposedDetails;
using EntityTypes.Animation;
using Studio2.Scripts.Views.EntityMethodView.UI;
using Studio2.Scripts.Views.EntitySelectorView.UI;
using GarmeDor.models.assets;
using Assets.Studio2.Scripts.UI;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Views.AddComponentPopupView.UI;
using Studio2.Scripts.Views.ComponentSelectorView.UI;
using Studio2.Scripts.Views.DetailsView.UI;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using Studio2.Scripts.Views.EnumSelectorView;
using Studio2.Scripts.Views.EnumSelectorView.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class SelectorsTests : UiTestBase
    {
        /// <summary>
        /// A local enum gives the field known values whose names can be checked in order.
        /// </summary>
        enum Axis { X, Y, Z }

        /// <summary>
        /// Entries follow the list order, so index 2 is Z. Picking it reports Axis.Z, updates the
        /// shown string and closes the selector.
        /// </summary>
        [Fact]
        public async Task Enum_field_opens_its_value_list_and_the_picked_value_becomes_the_property()
        {
            await Boot();
            var selector = View.Create<EnumSelectorPanel>(p => Scene.Set(p.GetComponentInChildren<EnumSelectorPopUpManager>(true), "prefabSource", Template<EnumSelectorEntry>()));
            var field = View.Create<EnumComponentPropertyTypeViewEntry>(f => f.GetComponentInChildren<FloatingPanelHookOnRequest>(true).identity = FloatingPanelIdentity.ENUM_SELECTOR_VIEW);
            field.Initialize(Axis.X, false);
            field.InitializeEnumDropDown(new EventList<Enum> { Axis.X, Axis.Y, Axis.Z });
            object reported = null;
            field.onPropertyValueChanged += (_, v) => reported = v;

            field.GetComponentInChildren<FloatingPanelHookOnRequest>().GrabControl();
            var entries = selector.GetComponentsInChildren<EnumSelectorEntry>();
            Assert.Equal(new[] { "X", "Y", "Z" }, entries.Select(e => e.Name));
            entries[2].RequestSelect();

            Assert.Equal(Axis.Z, reported);
            Assert.Equal("Z", field.EnumString);
            Assert.False(selector.IsVisible);
        }

        /// <summary>
        /// Picking the second entry reports the Fill light component. Reopening and calling
        /// SetValueToNone reports null, so reported holds both picks in order.
        /// </summary>
        [Fact]
        public async Task Component_field_lists_the_components_it_was_given_and_the_pick_or_none_becomes_the_property()
        {
            await Boot();
            var selector = View.Create<ComponentSelectorPanel>(p => Scene.Set(p.GetComponentInChildren<ComponentSelectorPopUpManager>(true), "prefabSource", Template<ComponentSelectorPopUpEntry>()));
            var field = View.Create<ComponentComponentPropertyTypeViewEntry>(f => f.GetComponentInChildren<FloatingPanelHookOnRequest>(true).identity = FloatingPanelIdentity.COMPONENT_SELECTOR_VIEW);
            // The lights' entities are not added to any scene, so the list comes only from
            // UpdateComponentList.
            var lamps = new[] { new Entities.Entity("Key light").AddComponent<LightComponent>(), new Entities.Entity("Fill light").AddComponent<LightComponent>() };
            field.UpdateComponentList(new EventList<Entities.Components.EntityComponent>(lamps));
            var reported = new System.Collections.Generic.List<object>();
            field.onPropertyValueChanged += (_, v) => reported.Add(v);
            var hook = field.GetComponentInChildren<FloatingPanelHookOnRequest>();

            hook.GrabControl();
            selector.GetComponentsInChildren<ComponentSelectorPopUpEntry>()[1].RequestSelect();
            Assert.False(selector.IsVisible);
            hook.GrabControl();
            selector.SetValueToNone();

            Assert.Equal(new object[] { lamps[1], null }, reported);
        }

        /// <summary>
        /// It holds one exposed component reference, so ExposedPropertyFactory yields a single
        /// detail for it.
        /// </summary>
        public class LampHolder { public Entities.Components.Reference.ComponentReference<LightComponent> Lamp = new(); }

        /// <summary>
        /// The row chooses its editor from propertyTypePrefabs by the ComponentReference type. It
        /// then offers the active world's LightComponents and names the referenced one.
        /// </summary>
        [Fact]
        public async Task Component_reference_row_offers_the_scenes_components_of_the_referenced_type_and_names_the_referenced_one()
        {
            await OpenScene();
            var selector = View.Create<ComponentSelectorPanel>(p => Scene.Set(p.GetComponentInChildren<ComponentSelectorPopUpManager>(true), "prefabSource", Template<ComponentSelectorPopUpEntry>()));
            var field = View.Prefab<ComponentComponentPropertyTypeViewEntry>(f => f.GetComponentInChildren<FloatingPanelHookOnRequest>(true).identity = FloatingPanelIdentity.COMPONENT_SELECTOR_VIEW);
            var row = View.Create<StudioComponentPropertyEntry>(r => Scene.Set(r, "propertyTypePrefabs", new SerializedDictionary<ExposedPropertyType, ComponentPropertyTypeViewEntry> { [ExposedPropertyType.ComponentReference] = field }));
            var lamp = new Entities.Entity("Key light").AddComponent<LightComponent>();
            ActiveScene.world.AddEntityAsRoot(lamp.entity);
            var holder = new LampHolder();
            holder.Lamp.Set(lamp);

            row.InitializeData(ExposedPropertyFactory.GetDetails(holder).Single());
            row.UpdateActiveScene(ActiveScene);
            UnityEngine.PlayerLoop.Tick(); // the row's editor starts
            row.GetComponentInChildren<ComponentComponentPropertyTypeViewEntry>().GetComponentInChildren<FloatingPanelHookOnRequest>().GrabControl();

            // The offered values must match the world's LightComponents in the same order.
            Assert.Equal(ActiveScene.world.GetComponents<LightComponent>(), selector.GetComponentsInChildren<ComponentSelectorPopUpEntry>().Select(e => e.value));
            Assert.Equal("Key light", row.ComponentName);
        }

        /// <summary>
        /// Coil Pro is offered and Transform is not. Adding Light with no actor selected leaves the
        /// actor without a light and closes the popup.
        /// </summary>
        [Fact]
        public async Task Add_component_list_offers_the_addable_components_and_with_no_actor_selected_none_gets_one()
        {
            await OpenScene();
            // Each entry template gets a HoveringDropdownOption child, wired into its
            // hoverinDropdownOption field.
            var popup = View.Create<AddComponentPopupPanel>(p => Child<AddComponentPopupInstancer>(p, i => Scene.Set(i, "prefabSource",
                Template<AddComponentTypeEntry>(e => Scene.Set(e, "hoverinDropdownOption", Child<HoveringDropdownOption>(e))))));
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            popup.OpenFloatingPanel();
            UnityEngine.PlayerLoop.Tick(); // the list fills when the panel first shows
            var offered = popup.GetComponentsInChildren<AddComponentTypeEntry>().Select(e => e.Name).ToList();
            Assert.Contains("Coil Pro", offered);
            Assert.DoesNotContain("Transform", offered);
            var light = popup.GetComponentsInChildren<AddComponentTypeEntry>().Single(e => e.Name == "Light");

            light.AddComponentToEntity();
            Assert.Null(actor.GetComponent<LightComponent>());
            Assert.False(popup.IsVisible);
        }

        /// <summary>
        /// The picker lists the world's root entities, and selecting the actor's entry reports that
        /// same instance. SetAsReferencePose takes effect only once the actor is selected, and it
        /// copies the raised hips into the reference pose. Executing ResetResidualVolume of
        /// CoilProComponent throws InvalidOperationException.
        /// </summary>
        [Fact]
        public async Task Entity_list_shows_the_scenes_root_entities_and_reports_the_picked_one_and_a_method_runs_on_the_selected_actor()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var picker = View.Create<PopUpSelectorManager>(m => Scene.Set(m, "prefabSource", Template<EntitySelectorPopupEntry>()));
            Entities.Entity picked = null;
            picker.onSelectedEntity += (_, e) => picked = e;
            picker.SetDataSource(ActiveScene.world.RootEntities);
            picker.GetComponentsInChildren<EntitySelectorPopupEntry>().Single(e => e.Name == actor.name).RequestSelect();
            Assert.Same(actor, picked);

            var method = View.Create<EntityMethodEntry>();
            method.InitializeData(new EntityMethod(typeof(HumanoidComponent).GetMethod(nameof(HumanoidComponent.SetAsReferencePose))));
            var humanoid = actor.GetComponentInChildren<HumanoidComponent>();
            var hips = humanoid.GetBoneEntity(HumanBodyBone.Hips);
            // Moving the hips to y 5 makes a copy into the reference pose easy to tell apart from
            // an unchanged one.
            hips.transform.localPosition = new System.Numerics.Vector3(0, 5, 0);
            method.Execute(); // nothing selected
            Assert.NotEqual(5, humanoid.referencePose[HumanBodyBone.Hips].position.Y);
            Presenter.SelectSceneItem(actor);
            method.Execute();
            Assert.Equal(5, humanoid.referencePose[HumanBodyBone.Hips].position.Y);
            method.InitializeData(new EntityMethod(typeof(CoilProComponent).GetMethod(nameof(CoilProComponent.ResetResidualVolume))));
            Assert.Throws<InvalidOperationException>(method.Execute);
        }
    }
}
