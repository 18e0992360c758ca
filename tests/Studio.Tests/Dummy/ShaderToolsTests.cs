/*
 * Opens a scene, adds a person and creates the shader tools, then checks that their buttons act
 * only on the selected entity. Ghosting before any selection leaves the actor shown. After the
 * actor is selected, the tools ghost it, hide its gloves and ask the camera to follow it.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities.Helper.Enums;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Studio2.Scripts.TemporaryScripts;
using Xunit;

namespace Studio.Tests.Dummy
{
    /// <summary>The shader test tools' buttons on the entity selected in the open scene.</summary>
    public class ShaderToolsTests : SceneTestBase, IDisposable
    {
        public override void Dispose()
        {
            base.Dispose();
            // The tools keep a static instance, which is cleared so the next test makes its own.
            ShaderTestUIController.instance = null;
        }

        [Fact]
        public async Task The_shader_tools_ghost_the_selected_actor_hide_its_gloves_and_follow_it_with_the_camera()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var tools = View.Create<ShaderTestUIController>();
            var shown = EntityVisualizer.Instance.FindVisualizedEntity(actor);
            // Nothing is selected yet, so this ghosting leaves the actor shown.
            tools.SetVisibilityGhosted();
            Assert.Equal(EntityVisibilityState.SHOWN, shown.GetVisibilityState());
            Entities.Entity followed = null;
            // Records the entity from the presenter's follow request, to compare with the actor.
            Presenter.onRequestCameraFollow += (_, e) => followed = e.EntityToFollow;

            Presenter.SelectSceneItem(actor);
            tools.SetVisibilityGhosted();
            tools.ToggleHandsOnly();
            tools.SetCameraFollow();

            Assert.Equal((EntityVisibilityState.GHOSTED, MeshVisibilityState.HIDE_GLOVES), (shown.GetVisibilityState(), shown.GetMeshVisibilityState()));
            Assert.Same(actor, followed);
        }
    }
}
