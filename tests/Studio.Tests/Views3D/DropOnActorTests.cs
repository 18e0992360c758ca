/*
 * Checks that dragging outliner rows onto an actor's 3D body pairs or retargets that actor.
 * DragOnto begins a drag on the row's drag sender and ticks the player loop. It then calls the
 * body's private mouse messages by reflection, as Unity would when the pointer crosses the body's
 * collider, ends the drag and ticks again. The first test drops a live input row and then a
 * character row on one actor and expects the suit paired and the character retargeted. The second
 * lets the pointer leave the body before letting go and expects no pairing.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Components;
using Entities.Components.Animation;
using GarmeDor.models.assets;
using Studio.Tests.SceneView;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>Rows of the outliner dragged into the 3D view and dropped on an actor's body.</summary>
    public class DropOnActorTests : OutlinerTestBase
    {
        /// <summary>Drags the row, the pointer passing over the actor's 3D object (and leaving it again unless dropped there), and lets go.</summary>
        static void DragOnto(SceneOutlinerEntry row, Entities.Entity actor, bool dropOnIt = true)
        {
            // One left-button event object is shared by the begin and end calls, so both describe
            // the same drag.
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            var sender = row.GetComponentInChildren<DragAndDropSender>();
            // This lookup throws KeyNotFoundException if the actor has no 3D object, as
            // EntityVisualizerTests shows for a deleted actor.
            var body = EntityVisualizer.Instance.GetEntityGameObject(actor);
            void Mouse(string message) // what Unity sends the object whose collider is under the pointer
            {
                // Every behaviour on the body is tried; GetMethod returns null for those without
                // the private message, and the null-conditional Invoke then skips them instead of
                // throwing.
                foreach (var b in body.GetComponents<MonoBehaviour>())
                    b.GetType().GetMethod(message, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(b, null);
            }
            sender.OnBeginDrag(data);
            // Ticking after the drag begins lets per-frame updates see the drag in progress before
            // the pointer reaches the body.
            PlayerLoop.Tick();
            Mouse("OnMouseEnter");
            // With dropOnIt false, the exit message arrives before the release, so the drop
            // happens with no actor under the pointer.
            if (!dropOnIt) Mouse("OnMouseExit");
            sender.OnEndDrag(data);
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task Dropping_a_suit_on_an_actor_pairs_them_and_dropping_a_character_retargets_the_actor_to_it()
        {
            await OpenScene();
            // The pointer is marked as hovering the 3D viewport before any drag, in both tests.
            StudioUIManager.config.isHovering3DViewport.Value = true;
            Connect(SimulatedDeviceKind.Suit, "Suit A");
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // A character entity with humanoid and animatable components, added as a scene
            // element, gives the outliner a character row to drag.
            var character = new Entities.Entity("Robot");
            character.AddComponent<HumanoidComponent>();
            character.AddComponent<AnimatableComponent>();
            await ActiveScene.CreateSceneElementEntity(character, RmpAssetType.Character);
            // The tick before reading the rows lets the outliner take in the newly added actor and
            // character.
            PlayerLoop.Tick();
            var actorRow = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            DragOnto(Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single(), actor);
            // Only the start of the paired suit's name is checked against the connected device
            // name "Suit A".
            Assert.StartsWith("Suit A", ((UIActor)actorRow.value).PairedSuit?.Name);
            DragOnto(Rows<SceneOutlinerCharacterEntry>(SceneElementType.Character).Single(), actor);
            Assert.Equal("Robot", actorRow.RetargetedCharacterName);
        }

        [Fact]
        public async Task A_suit_dropped_after_the_pointer_left_the_actor_pairs_nothing()
        {
            await OpenScene();
            StudioUIManager.config.isHovering3DViewport.Value = true;
            Connect(SimulatedDeviceKind.Suit, "Suit A");
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            PlayerLoop.Tick();
            DragOnto(Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single(), actor, dropOnIt: false);
            Assert.Null(((UIActor)Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single().value).PairedSuit);
        }
    }
}
