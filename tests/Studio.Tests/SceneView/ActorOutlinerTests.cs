/*
 * Exercises the actor row in the scene outliner through its controls and menu. The tests cycle
 * visibility with the eye icon and the H key, ask the camera to follow the actor and then stop,
 * and retarget the actor onto a character and detach it. Each test opens a scene, creates a
 * default Person asset and works on its single actor row. Results are read both from the entity's
 * components and from the row's own flags, so a test fails if either side stops matching the
 * other.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Extensions;
using Entities.Helper.Enums;
using GarmeDor.models.assets;
using Studio2.Scripts.Models.DataClasses;
using StudioRuntimes.Utilities;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class ActorOutlinerTests : OutlinerTestBase
    {
        [Fact]
        public async Task The_eye_icon_and_the_H_key_cycle_an_actors_visibility_but_not_while_recording()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            var animatable = actor.GetComponent<AnimatableComponent>();

            // One cycle on a freshly created actor lands on Semi, and the row's label must match
            // that state's description text.
            row.CycleVisibilityState();
            Assert.Equal(EntityVisibilityState.Semi, animatable.entityVisibilityState);
            Assert.Equal(EntityVisibilityState.Semi.GetDescription(), row.VisibilityStateName);

            Presenter.SelectSceneItem(actor);
            // The actor is selected before H is pressed, and H moves the state on from Semi to
            // Hide while the row keeps showing its icon.
            Press(Key.H);
            Assert.Equal(EntityVisibilityState.Hide, animatable.entityVisibilityState);
            Assert.True(row.ShowVisibilityIcon);

            // With recording on, pressing H again must leave the state at Hide instead of cycling
            // it.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            Press(Key.H);
            Assert.Equal(EntityVisibilityState.Hide, animatable.entityVisibilityState);
        }

        [Fact]
        public async Task Follow_with_camera_from_the_actor_menu_asks_the_camera_to_follow_it_until_stopped()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            // This holds the last arguments raised through onRequestCameraFollow and stays null if
            // no request is made.
            RequestCameraFollowArgs asked = null;
            Presenter.onRequestCameraFollow += (_, args) => asked = args;

            Choose(row, "Follow with camera");
            Assert.Same(actor, asked.EntityToFollow);
            Assert.True(((Assets.Studio2.Scripts.Views.SceneView.UIActor)row.value).IsFollowedByCamera);

            Choose(row, "Stop camera follow");
            // Stopping follow raises the same event again, now with a null entity, and the row's
            // follow flag clears.
            Assert.Null(asked.EntityToFollow);
            Assert.False(((Assets.Studio2.Scripts.Views.SceneView.UIActor)row.value).IsFollowedByCamera);
        }
    
        [Fact]
        public async Task Retargeting_an_actor_to_a_character_from_its_menu_links_the_rows_and_detaching_unlinks_them()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // The character is built by hand with humanoid and animatable components and added as
            // a Character element. One player-loop tick runs before the character row is looked
            // up.
            var character = new Entities.Entity("Robot");
            character.AddComponent<HumanoidComponent>();
            character.AddComponent<AnimatableComponent>();
            await ActiveScene.CreateSceneElementEntity(character, RmpAssetType.Character);
            UnityEngine.PlayerLoop.Tick();
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();
            var characterRow = Rows<SceneOutlinerCharacterEntry>(SceneElementType.Character).Single();

            Choose(row, "Retarget to Character", "Robot");
            Assert.True(row.IsRetargeted);
            Assert.Equal("Robot", row.RetargetedCharacterName);
            Presenter.SelectSceneItem(actor);
            // Selecting the actor marks the linked character row as a secondary selection with a
            // Related relationship.
            Assert.True(characterRow.IsSecondarySelected);
            Assert.Equal(Relationship.Related, characterRow.SelectionRelationship);

            // The detach entry's label carries the character's name, so it matches only while the
            // actor is retargeted to Robot.
            Choose(row, "Detach from Robot");
            Assert.False(row.IsRetargeted);
            Assert.False(characterRow.IsSecondarySelected);
        }
    }
}
