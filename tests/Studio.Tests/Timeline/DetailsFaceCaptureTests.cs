/*
 * Exercises the face-capture corrections of the actor filters view for an actor paired with a
 * simulated phone app. SelectedFaceActor grants the team face-capture access, builds the filters
 * inside a details section, and wires a stand-alone slider and a drag-release component to the
 * face entry. It then pairs the phone with a selected person actor and returns that actor's
 * face-capture constraint. The face and brows fields are set by the helper and used by
 * ReleaseBrows and by the facts, so the helper must run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Components.LiveInput;
using Studio2.Scripts.UI;
using Stubs.DeviceService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    /// <summary>The face-capture corrections in the actor filters of an actor paired with the phone app's face capture.</summary>
    public class DetailsFaceCaptureTests : Devices.DevicesTestBase
    {
        FaceCaptureEntry face;
        Slider brows;

        async Task<FaceCaptureConstraint> SelectedFaceActor()
        {
            await Start(openScene: true);
            // The stub server's entitlements for the selected team are replaced and the teams
            // reloaded before any view is built, so the filters see a plan that allows face
            // capture.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = Newtonsoft.Json.Linq.JObject.Parse("{\"plan\":\"STARTER\",\"access_face_capture\":true}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            var filters = View.Create<ActorFiltersSettingsView>();
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", filters));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
            face = Scene.Get<FaceCaptureEntry>(filters, "_faceCaptureEntry");
            brows = View.Create<Slider>(); // the brows slider: dragging sets the value, releasing it commits
            brows.onValueChanged.AddListener(face.SetBrowsModifier);
            // SliderDrag provides the commit path: changing the value only calls SetBrowsModifier,
            // and FinalizeBrowsModifier runs when onSliderEndDrag fires.
            var release = brows.gameObject.AddComponent<SliderDrag>();
            Scene.Set(release, "slider", brows);
            release.onSliderEndDrag += (_, _) => face.FinalizeBrowsModifier();
            var actor = await ActiveScene.CreateDefaultAsset(global::GarmeDor.models.assets.RmpAssetType.Person);
            var phone = Connect(SimulatedDeviceKind.PhoneApp, "Phone", usb: false);
            PlayerLoop.Tick();
            Presenter.SelectSceneItem(actor);
            Presenter.PairLiveInputWithActor(actor.GetComponentInChildren<NewtonComponent>(),
                ActiveScene.world.GetComponents<FaceCaptureComponent>().Single(c => c.DeviceID == phone.DeviceId));
            PlayerLoop.Tick();
            Assert.True(section.IsSectionVisible && filters.AreFaceFiltersVisible && face.ShowFaceCaptureModifiers);
            brows.SetValueWithoutNotify(face.FaceBrowsModifier); // the slider shows the current value
            // The constraint returned here is the one the facts check the entry's edits against.
            Assert.True(Presenter.TryGetSelectedFaceCaptureConstraint(out var constraint, out _, out _));
            return constraint;
        }

        /// <summary>
        /// Sets the value through the property, which notifies onValueChanged when the value
        /// changes. It then calls each pointer-up handler on the slider's object to end the drag.
        /// </summary>
        void ReleaseBrows(float at)
        {
            brows.value = at;
            foreach (var h in brows.GetComponents<UnityEngine.EventSystems.IPointerUpHandler>()) h.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
        }

        /// <summary>
        /// A real Button wired to the action, so Click reaches the action through the button's own
        /// pointer handlers rather than calling it directly.
        /// </summary>
        Button ButtonFor(UnityEngine.Events.UnityAction action)
        {
            var button = View.Create<Button>();
            button.onClick.AddListener(action);
            return button;
        }

        [Fact]
        public async Task Switching_on_expression_corrections_and_dragging_the_brows_slider_sets_the_actor_s_face_corrections_and_reset_takes_them_back()
        {
            var constraint = await SelectedFaceActor();
            // Corrections are switched on before the slider moves; with corrections on, releasing
            // the slider at 0.5 sets BrowsMult to 0.5.
            Click(ButtonFor(face.ToggleApplyCorrectionsFace));
            ReleaseBrows(0.5f);

            Assert.True(constraint.Configuration.ApplyMultipliers);
            Assert.Equal(0.5f, constraint.Configuration.BrowsMult);
            Assert.Equal(0.5f, face.FaceBrowsModifier);
            Assert.True(face.ShowExpressionsResetButton);

            // Reset brings BrowsMult back to 1 and hides the reset button. The Undo that follows
            // restores 0.5 on the entry, which shows the reset was one undoable step.
            Click(ButtonFor(face.ResetModifierValues));
            Assert.Equal(1f, constraint.Configuration.BrowsMult);
            Assert.False(face.ShowExpressionsResetButton);
            ActiveScene.Undo();
            Assert.Equal(0.5f, face.FaceBrowsModifier);
        }

        [Fact]
        public async Task Releasing_the_brows_slider_where_it_was_adds_no_step_to_the_scene_history()
        {
            await SelectedFaceActor();
            // The number of scene commands before the release is the baseline.
            var steps = ActiveScene.SceneCommands.Count;
            // A release at the slider's current value: Slider does not notify when a value is
            // unchanged, so only the release path runs, and the count must stay the same.
            ReleaseBrows(1f);
            Assert.Equal(steps, ActiveScene.SceneCommands.Count);
        }
    }
}
