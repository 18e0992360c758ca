/*
 * Tests the scene selection details panel, which is assembled by hand from its view components.
 * Each private serialized link is set through Scene.Set, and the chain runs panel, section,
 * content view, then input field. The first test opens a bare scene and drives a typed position
 * through simulated input. The other two build their views inside the RecordTake callback and act
 * on the active take's actor. Each of those two selects the actor and then clears the selection
 * before asserting, so the panel shows that actor.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using GarmeDor.models.assets;
using Entities.Components;
using Entities.Components.Animation;
using Studio.Tests.Support;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.UIComponents.Elements;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class SelectionDetailsTests : TimelineTestBase
    {
        /// <summary>
        /// Makes a Vector3InputField whose private _inputFields map holds a fresh TMP_InputField
        /// for each of X, Y and Z. Only the Y field is given an onEndEdit listener, so only edits
        /// to Y reach the vector field here. Y is handed back so the caller can click it and type
        /// into it.
        /// </summary>
        Vector3InputField VectorField(out TMP_InputField y)
        {
            var fields = new SerializedDictionary<Vector3Values, TMP_InputField>();
            foreach (var axis in new[] { Vector3Values.X, Vector3Values.Y, Vector3Values.Z }) fields[axis] = View.Create<TMP_InputField>();
            y = fields[Vector3Values.Y];
            var field = View.Create<Vector3InputField>(f => Scene.Set(f, "_inputFields", fields));
            // This listener is what carries the typed Y text into the vector field; without it,
            // finishing an edit would change nothing.
            y.onEndEdit.AddListener(field.ApplyYValue);
            return field;
        }

        [Fact]
        public async Task Selecting_an_actor_shows_its_transform_section_and_a_typed_position_moves_it()
        {
            await OpenScene();
            var position = VectorField(out var y);
            // Each view reaches the next only through the private field set here, so leaving out
            // one link cuts the panel off from the position input.
            var transformView = View.Create<SceneObjectTransformView>(v => Scene.Set(v, "_positionInputField", position));
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", transformView));
            var panel = View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new System.Collections.Generic.List<SceneSelectionDetailsPanelSection> { section }));
            // Before anything is selected, the panel reports its empty-state text.
            Assert.Equal("No scene element selected", panel.EmptyStateText);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);

            Presenter.SelectSceneItem(actor);
            Assert.Equal(actor.name, panel.SelectedObjectName);
            Assert.True(section.IsSectionVisible && transformView.ShowPositionInput);
            // Clicking focuses Y, and the trailing newline ends the edit, which raises onEndEdit
            // with "1.5". The delay and the two frames let the asynchronous and per-frame updates
            // finish before the asserts run.
            Scene.Click(y);
            Input.TypeText("1.5\n");
            await Task.Delay(20);
            PlayerLoop.RunFrames(2);

            // The typed 1.5 lands on the actor's local Y position and is echoed back as the
            // field's Y text.
            Assert.Equal(1.5f, actor.transform.localPosition.Y);
            Assert.Equal("1.5", position.YValueText);
            // Collapsing is persisted: reading the section's stored state with a default of true
            // returns false.
            panel.CollapseAllSections();
            Assert.True(panel.AreAllSectionsCollapsed);
            Assert.False(StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(transformView.CollapsibleSection, true));
        }
    
        [Fact]
        public async Task The_active_take_s_actor_retargeted_to_a_character_gets_its_options_and_mirroring_toggles_there()
        {
            // The view is assigned inside the RecordTake callback, so it exists before the scene
            // opens and is read after the callback has run.
            RetargetingOptionsView options = null;
            await RecordTake(() =>
            {
                options = Built<RetargetingOptionsView>();
                var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", options));
                View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new System.Collections.Generic.List<SceneSelectionDetailsPanelSection> { section }));
            });
            var mirror = View.Create<UnityEngine.UI.Button>();
            // The mirror button is wired by hand to the view's toggle.
            mirror.onClick.AddListener(options.ToggleMirrorCharacterMesh);
            var character = new Entities.Entity("Robot"); // a character asset: humanoid, animatable, its retargeting options
            character.AddComponent<HumanoidComponent>();
            character.AddComponent<AnimatableComponent>();
            character.AddComponent<RetargetedSkinConfigurationsComponent>();
            await ActiveScene.CreateSceneElementEntity(character, RmpAssetType.Character);
            // Before any retargeting, a click on mirror changes nothing: the options have no
            // content and mirroring stays off.
            Scene.Click(mirror);
            Assert.False(options.HasContent || options.IsMirrorCharacterMeshEnabled);

            // Once the take's actor is retargeted to the character, the selection round trip makes
            // the panel show the retargeted actor's options.
            StudioRetargetingHelper.RetargetActorToCharacter(ActiveScene, Actor, character);
            Presenter.SelectSceneItem(Actor);
            Presenter.ClearSceneItemSelection(); // back to the active take's actor
            Assert.True(options.HasContent);
            Scene.Click(mirror);

            // The toggle writes to the RetargetedSkinConfigurationsComponent found under the
            // character, and the view reports the same state.
            Assert.True(character.GetComponentInChildren<RetargetedSkinConfigurationsComponent>().mirrorCharacterMeshEnabled);
            Assert.True(options.IsMirrorCharacterMeshEnabled);
        }
    
        [Fact]
        public async Task The_active_take_s_foot_locks_switch_off_from_the_actor_filters_while_elevation_tracking_asks_for_the_add_on_on_the_free_plan()
        {
            ActorFiltersSettingsView filters = null;
            await RecordTake(() =>
            {
                filters = Built<ActorFiltersSettingsView>();
                var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", filters));
                View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new System.Collections.Generic.List<SceneSelectionDetailsPanelSection> { section }));
            });
            Presenter.SelectSceneItem(Actor);
            Presenter.ClearSceneItemSelection(); // the active take's actor
            // The take that RecordTake builds carries a foot constraint, so the locomotion filter
            // starts out enabled.
            Assert.True(filters.IsLocomotionFilterEnabled);

            // Toggling the filter switches off that same FootKinematicConstraint inside the take's
            // action.
            filters.ToggleLocomotionFilter();
            Assert.False(FootLocks.isConstraintActive);
            Assert.False(filters.IsLocomotionFilterEnabled);
            // The floating panel is created before the toggle so that it exists and can be shown.
            // Elevation tracking then stays off and the panel becomes visible.
            var addOn = View.Create<Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows.SmartsuitPro2RequiredFloatingPanel>();
            filters.ToggleLocomotionElevationTracking();
            Assert.False(filters.IsElevationTrackingEnabled);
            Assert.True(addOn.IsVisible);
        }
    }
}
