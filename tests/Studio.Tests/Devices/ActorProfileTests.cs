/*
 * Tests the actor profile panel and the actor-name tooltip against a scene the runtime opens.
 * BeforeSceneOpens builds the panel, its measurement, name and colour managers, the header menu
 * and the tooltip before the scene loads, and keeps them in fields for each test to drive. The
 * helpers type centimetres into the first required measurement, save the way a click would, and
 * wait for the panel to release its profile after an asynchronous save. Together the tests cover
 * adding, editing from the header, hovering, and preset creation that depends on the team's plan.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities.Components;
using Studio2.Scripts.Utilities;
using GarmeDor.models.assets;
using Studio2.Scripts.Views.SceneView.UI.SceneHeader;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The actor profile panel (name, colours, measurements) and the actor-name tooltip, over the open scene.</summary>
    public class ActorProfileTests : DevicesTestBase
    {
        /// <summary>
        /// Components built in BeforeSceneOpens and wired into the panel through its serialized
        /// fields; the tests call them directly in place of clicking.
        /// </summary>
        ActorProfileFloatingPanel panel;
        ActorNameTooltipFloatingPanel tooltip;
        ActorProfileMeasurementsManager measurements;
        SceneHeaderContextualMenuController header;
        ActorNameManager names;
        ActorProfileColorStageManager colors;

        protected override void BeforeSceneOpens()
        {
            // The base setup runs first so the scene's shared views exist before the panel
            // components are added.
            base.BeforeSceneOpens();
            View.Create<Assets.Studio2.Scripts.Managers.TooltipImageManager>();
            // The camera carries the MainCamera tag so the tooltip has a main camera to position
            // itself against.
            var camera = View.Create<Camera>(c => c.tag = "MainCamera");
            tooltip = View.Create<ActorNameTooltipFloatingPanel>(p =>
            {
                Scene.Set(p, "mainCamera", camera);
                p.gameObject.AddComponent<Canvas>();
                p.gameObject.AddComponent<Studio.Scripts.Jalvorix.UI.StudioCanvas>();
            });
            // Each measurement instancer gets its own row prefab; Fill returns the row, so the
            // measurement input field inside it is filled as well.
            ActorProfileMeasurementsInstancer Rows() => View.Create<ActorProfileMeasurementsInstancer>(i => Scene.Set(i, "prefabSource",
                Prefab<ActorProfileMeasurementInput>(e => Fill(Fill(e).GetComponentInChildren<MeasurementInputField>(true))).gameObject));
            measurements = View.Create<ActorProfileMeasurementsManager>(m =>
            {
                Scene.Set(m, "_requiredMeasurementsInstancer", Rows());
                Scene.Set(m, "_optionalMeasurementsInstancer", Rows());
            });
            panel = View.Create<ActorProfileFloatingPanel>(p =>
            {
                Scene.Set(p, "_measurementsManager", measurements);
                Scene.Set(p, "_actorNameManager", names = View.Create<ActorNameManager>());
                // The colour manager needs an option prefab to build the colour choices the edit
                // test clicks.
                Scene.Set(p, "_colorStageManager", colors = View.Create<ActorProfileColorStageManager>(c => Scene.Set(c, "colorOptionPrefab", Prefab<ActorProfileColorOption>(o => Fill(o)).gameObject)));
            });
            header = View.Create<SceneHeaderContextualMenuController>();
        }

        /// <summary>Clicking the panel's save button takes the keyboard focus off the field typed into, then saves.</summary>
        void ClickSave()
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            panel.SaveActorProfile();
        }

        /// <summary>
        /// The first measurement row marked as required; Type writes into its centimetre field.
        /// </summary>
        MeasurementInputField Required => measurements.GetAllMeasurementValues().First(m => m.value.IsRequired).GetComponentInChildren<MeasurementInputField>();

        static void Type(MeasurementInputField field, string cm)
        {
            // The centimetre field is found by name among inactive children too, and
            // ApplyInputFieldValue pushes its text into the measurement.
            field.GetComponentsInChildren<TMPro.TMP_InputField>(true).First(f => f.name == "_cmInputField").text = cm;
            field.ApplyInputFieldValue();
        }

        /// <summary>The panel's close goes on after the new actor's upload; it ends by letting go of the profile.</summary>
        Task<bool> Closed() => Until(() => Scene.Get<object>(panel, "_actorProfileComponent") == null);

        [Fact]
        public async Task Adding_an_actor_needs_a_name_and_the_required_measurements_and_adds_it_to_the_scene()
        {
            await Start(openScene: true);
            panel.AddNewActor();
            Assert.True(panel.IsVisible);
            Assert.Equal("Add new Actor", panel.PanelTitle);
            Assert.Equal("Enter a valid Actor name", panel.SaveDisabledReasonText);

            // The name is entered with surrounding spaces; the actor found later is named Ada, so
            // they are trimmed.
            names.OnCharacterInputEnd("  Ada  ");
            // 500 cm is above the field's range, so the value is clamped to its maximum in metres.
            Type(Required, "500");
            Assert.Equal(Required.MaxMetersValue, Required.CurrentMetersValue);
            // An empty entry falls back to the default total height for a required dimension,
            // compared to three decimal places.
            Type(Required, "");
            Assert.Equal(Entities.Helper.ActorProfileHelper.GetDefaultValue(Entities.Helper.ActorDimension.TotalHeight, true), Required.CurrentMetersValue, 3);
            Type(Required, "180");
            Assert.True(panel.SaveButtonEnabled);

            // Save hides the panel at once while the actor is created asynchronously, hence the
            // waits for the actor and for the close.
            ClickSave();
            Assert.False(panel.IsVisible);
            Assert.True(await Until(() => ActiveScene.world.GetActors().Any(a => a.name == "Ada")));
            Assert.True(await Closed());
        }

        [Fact]
        public async Task Editing_the_selected_actor_from_the_header_asks_for_its_height_then_recolours_and_renames_it_and_its_tooltip()
        {
            // The actor is already paired and selected, so the header shows its name and enables
            // editing.
            var (actor, _) = await PairedSelectedActor();
            Assert.Equal(actor.name, header.SelectedEntityName);
            Assert.True(header.IsEditActorButtonEnabled);

            header.EditSelectedActor();
            Assert.Equal("Edit Actor profile", panel.PanelTitle);
            // The last colour option is taken; the panel's CurrentColor is what the actor must
            // carry after saving.
            var blue = colors.GetComponentsInChildren<ActorProfileColorOption>().Last();
            Click(blue);
            names.OnCharacterInputEnd("Bo");
            Assert.Equal("Fill out all required measurement fields", panel.SaveDisabledReasonText);
            // Saving is refused while a required measurement is empty, so the panel stays open.
            ClickSave();
            Assert.True(panel.IsVisible);
            Type(Required, "175");
            ClickSave();
            Assert.False(panel.IsVisible);

            Assert.Equal("Bo", actor.name);
            // The saved colour is compared after converting the profile's colour to a Unity
            // colour.
            Assert.Equal(panel.CurrentColor, actor.GetComponent<ActorProfileComponent>().color.ConvertToUnity());
        }

        [Fact]
        public async Task Hovering_an_actor_shows_its_name_in_its_colour_until_the_pointer_leaves_but_not_over_a_selection()
        {
            await Start(openScene: true);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // A hover is simulated by passing the entity behind the actor's child component.
            tooltip.TryOpenOnEntityHovered(actor.GetComponentInChildren<NewtonComponent>().entity);
            Assert.True(tooltip.IsVisible);
            Assert.Equal(actor.name, tooltip.ActorName);
            Assert.Equal(actor.GetComponent<ActorProfileComponent>().color.ConvertToUnity(), tooltip.TooltipColor);
            // Renaming updates the open tooltip's name without another hover.
            ActiveScene.RenameEntity(actor, "Cy");
            Assert.Equal("Cy", tooltip.ActorName);

            tooltip.TryOpenOnEntityHovered(null);
            Assert.False(tooltip.IsVisible);
            // The actor has to be registered as a scene item before it can be selected.
            Assert.True(await Until(() => Presenter.ActorHandler.GetSceneItem(actor) != null));
            Presenter.SelectSceneItem(actor);
            // Hovering an actor that is selected leaves the tooltip closed.
            tooltip.TryOpenOnEntityHovered(actor);
            Assert.False(tooltip.IsVisible);
        }

        [Fact]
        public async Task A_new_actor_becomes_a_team_preset_on_a_plan_with_presets_which_is_then_edited_but_not_on_the_free_plan()
        {
            await Start(openScene: true);
            View.Create<Assets.Studio2.Scripts.Views.DashboardView.DashboardPresenter>();
            // The returned list is read again later without refetching, so it reflects presets
            // added afterwards.
            var presets = Runtime.PresetsManager.GetPresets(StudioRuntimes.Presets.StudioPresetType.ACTOR_PROFILE_PRESET);
            panel.AddNewActor();
            names.OnCharacterInputEnd("Ada");
            Type(Required, "165");
            ClickSave();
            Assert.True(await Until(() => ActiveScene.world.GetActors().Any(a => a.name == "Ada")));
            Assert.True(await Closed());
            // On the default plan the new actor adds no preset.
            Assert.Empty(presets);

            // Gives the stub server's team a plan with an actor preset limit; LoadTeams refetches
            // it so the runtime sees the new entitlements.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = Newtonsoft.Json.Linq.JObject.Parse("{\"plan\":\"STARTER\",\"actor_presets_limit\":2}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            panel.AddNewActor();
            names.OnCharacterInputEnd("Bo");
            Type(Required, "180");
            ClickSave();
            Assert.True(await Until(() => presets.Count == 1));
            Assert.True(await Closed());
            var preset = (StudioRuntimes.Presets.IActorProfilePreset)presets.Single();

            panel.OpenPresetEdit(preset);
            Assert.Equal("Edit Actor preset", panel.PanelTitle);
            Type(Required, "170");
            ClickSave();
            // Height is typed in centimetres and stored in metres: 170 cm is checked against 1.7
            // within 0.001.
            Assert.True(await Until(() => System.Math.Abs(preset.PresetData.GetDimensionValue(Entities.Helper.ActorDimension.TotalHeight, out _) - 1.7f) < 0.001f));
        }
    }
}
