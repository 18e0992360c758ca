/*
 * Checks how the 3D visualizer mirrors scene entities as Unity objects, read through
 * EntityVisualizer.Instance after actors are added to the active scene. One test follows an actor
 * from creation through a move to deletion. Another checks the outline layer, hiding during
 * another actor's recording and the outline setting. A third sends private mouse messages by
 * reflection for hover and click selection. The last turns a preview actor into a scene actor and
 * puts a library preview on its own layer; several steps tick the player loop so per-frame updates
 * apply first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities.Helper.Enums;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class EntityVisualizerTests : SceneTestBase
    {
        [Fact]
        public async Task An_actor_added_to_the_scene_appears_in_3D_follows_its_moves_and_goes_when_deleted()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var go = EntityVisualizer.Instance.GetEntityGameObject(actor);
            // The 3D object takes the entity's name.
            Assert.Equal(actor.name, go.name);
            actor.transform.localPosition = new System.Numerics.Vector3(1, 0, 2);
            // The new position reaches the 3D object on a tick, not at assignment, so the tick
            // must come before the check.
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(new Vector3(1, 0, 2), go.transform.localPosition);

            Assert.True(await ActiveScene.DeleteSceneElementEntity(actor));
            UnityEngine.PlayerLoop.Tick();
            // The test uses == rather than Assert.Null because Unity's overloaded equality reports
            // a destroyed object as null while the C# reference itself is still set.
            Assert.True(go == null);
            // After deletion the actor is no longer known to the visualizer, so the lookup throws
            // rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => EntityVisualizer.Instance.GetEntityGameObject(actor));
        }

        [Fact]
        public async Task The_selected_actor_is_outlined_and_while_another_records_it_is_hidden()
        {
            // The layer is registered for this test only, and the finally block removes it so
            // later tests see the layer list unchanged.
            LayerMask.Layers.Add("OutlineFull");
            try
            {
                await OpenScene();
                var visualizer = EntityVisualizer.Instance;
                var outline = new ScriptableRendererFeature { name = "Outline" };
                // Renderer data holding a feature named "Outline" goes into the private field so
                // the outline setting has a feature to switch; its isActive is checked at the end.
                Scene.Set(visualizer, "_forwardRenderer", new UniversalRendererData { rendererFeatures = { outline } });
                var a = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
                var b = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);

                Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(a));
                UnityEngine.PlayerLoop.Tick();
                // The selected actor moves to the OutlineFull layer while the unselected one stays
                // on layer 0, the default layer.
                Assert.Equal(LayerMask.NameToLayer("OutlineFull"), visualizer.GetEntityGameObject(a).layer);
                Assert.Equal(0, visualizer.GetEntityGameObject(b).layer);

                // Only a is listed as recording, so b keeps its entity shown with its mesh hidden
                // while a stays fully shown.
                Presenter.SetIsRecording(true, new[] { a });
                Assert.Equal(EntityVisibilityState.ShowEntityWithMeshHidden, visualizer.FindVisualizedEntity(b).GetVisibilityState());
                Assert.Equal(EntityVisibilityState.ShowEntity, visualizer.FindVisualizedEntity(a).GetVisibilityState());
                // Stopping the recording with a null list restores b to fully shown.
                Presenter.SetIsRecording(false, null);
                Assert.Equal(EntityVisibilityState.ShowEntity, visualizer.FindVisualizedEntity(b).GetVisibilityState());

                // Turning off mesh outlines in the studio settings is expected to deactivate the
                // renderer feature at once, without a tick.
                StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsMeshOutlineEnabled.Value = false;
                Assert.False(outline.isActive);
            }
            finally { LayerMask.Layers.Remove("OutlineFull"); }
        }
    
        /// <summary>
        /// Unlike the helper in DropOnActorTests, this throws if the object lacks
        /// EntityMouseBehaviours or the handler, so a missing handler fails the test.
        /// </summary>
        static void Mouse(GameObject go, string message) // what Unity sends when the pointer's ray meets the object's collider
            => typeof(EntityMouseBehaviours).GetMethod(message, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(go.GetComponent<EntityMouseBehaviours>(), null);

        [Fact]
        public async Task Hovering_an_actor_in_the_viewport_names_it_and_clicking_selects_it_unless_alt_is_held()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var go = EntityVisualizer.Instance.GetEntityGameObject(actor);
            StudioUIManager.config.isHovering3DViewport.Value = true;

            Mouse(go, "OnMouseEnter");
            Assert.Same(actor, StudioUIManager.config.hoveredActor.Value);
            // With alt held the click must not select, so no entity is selected afterwards; the
            // finally block releases the key even if the call throws.
            Input.SetKey(KeyCode.LeftAlt, true); // alt-drag orbits the camera
            try { Mouse(go, "OnMouseDown"); } finally { Input.SetKey(KeyCode.LeftAlt, false); }
            Assert.False(Presenter.TryGetSelectedEntity(out _));
            // The same click without alt selects the hovered actor.
            Mouse(go, "OnMouseDown");
            Assert.True(Presenter.TryGetSelectedEntity(out var selected) && selected == actor);
            Mouse(go, "OnMouseExit");
            Assert.Null(StudioUIManager.config.hoveredActor.Value);
        }
    
        [Fact]
        public async Task A_new_actor_previewed_while_its_profile_is_edited_keeps_its_3D_object_once_added_and_library_previews_stay_on_their_layer()
        {
            await OpenScene();
            var visualizer = EntityVisualizer.Instance;
            // Before any preview exists, DeleteTempActor throws InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => visualizer.DeleteTempActor()); // nothing previewed yet
            var actor = Entities.Pipeline.EntityFactory.LoadNewtonWorld(true).RootEntities[0];
            // The preview is built from the root entity of a freshly loaded world that is not yet
            // in the scene.
            visualizer.ConvertTempActorEntityToUnity(actor);
            var preview = visualizer.GetEntityGameObject(actor);
            actor.name = "Ada";
            Assert.True(await ActiveScene.CreateSceneElementEntity(actor, RmpAssetType.Person));
            // Adding the previewed actor to the scene reuses the preview's object rather than
            // creating a new one, and renames it to the name set after the preview was made.
            Assert.Same(preview, visualizer.GetEntityGameObject(actor));
            Assert.Equal("Ada", preview.name);
            Assert.NotNull(preview.GetComponent<EntityMouseBehaviours>()); // clickable as any added actor

            LayerMask.Layers.Add("LibraryPreview");
            try
            {
                // The library entity is converted on the named layer with a red colour, and its
                // hips object is returned.
                var hips = visualizer.ConvertLibraryEntityToUnityAndReturnHips(Entities.Pipeline.EntityFactory.LoadNewtonWorld(true).RootEntities[0], "LibraryPreview", new Color(1, 0, 0, 1));
                Assert.Equal("Hips", hips.name);
                Assert.Equal(LayerMask.NameToLayer("LibraryPreview"), hips.layer);
                // Hiding that layer's library entities deactivates the hips in the hierarchy.
                visualizer.SetLibraryEntitiesVisibility("LibraryPreview", false);
                Assert.False(hips.activeInHierarchy);
            }
            finally { LayerMask.Layers.Remove("LibraryPreview"); }
        }
    }
}
