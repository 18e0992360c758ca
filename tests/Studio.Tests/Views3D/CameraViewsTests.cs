/*
 * Runs the 3D stage with a scene open: the top view and returning from a look-at, camera follow
 * ended by a pan, and what leaving the scene canvas does. Before the scene opens, it creates the
 * actor name tooltip panel, a camera with CameraNavigation and the stage manager. The manager gets
 * the camera, its navigation and renderer data holding one SSAO feature. The stage manager is
 * destroyed before the base dispose runs.
 */
using System.IO;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.Views.Entities3DView;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>The 3D stage as the Studio canvas holds it: the main camera with its navigation, the gizmo camera and the stage manager.</summary>
    public class CameraViewsTests : SceneTestBase, System.IDisposable
    {
        Camera camera;
        MainEntitiesStageManager stage;
        /// <summary>
        /// Kept as a field so a test can read isActive after the ambient occlusion setting changes.
        /// </summary>
        readonly ScriptableRendererFeature occlusion = new ScriptableRendererFeature { name = "SSAO" };

        protected override void BeforeSceneOpens()
        {
            View.Create<Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile.ActorNameTooltipFloatingPanel>();
            camera = View.Create<Camera>();
            var navigation = camera.gameObject.AddComponent<CameraNavigation>();
            stage = View.Create<MainEntitiesStageManager>(m =>
            {
                Scene.Set(m, "mainCamera", camera);
                Scene.Set(m, "cameraNavigation", navigation);
                Scene.Set(m, "scriptableRendererData", new UniversalRendererData { rendererFeatures = { occlusion } });
            });
        }

        /// <summary>
        /// Compares vectors to within 1e-3 by the length of their difference, and names both in the
        /// failure message.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

        [Fact]
        public async Task The_top_view_puts_the_camera_5m_above_the_selected_actor_and_a_look_at_can_go_back_to_it()
        {
            await OpenScene();
            // The opened scene starts the camera at (0, 1, 5).
            Near(new Vector3(0, 1, 5), camera.transform.position);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // The actor is moved 2 along x before it is selected.
            actor.transform.localPosition = new System.Numerics.Vector3(2, 0, 0);
            Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(actor));
            var panel = View.Create<CameraViewsFloatingPanel>();

            panel.SetCameraView(FixedCameraViews.Top);
            Assert.True(panel.IsTopCameraViewSelected);
            var hip = actor.GetComponent<Entities.Components.HumanoidComponent>().hip.entity.transform.position;
            // Top view: x from the actor's position (2), y 5 above the hip, z at the hip's z.
            Near(new Vector3(2, hip.Y + 5, hip.Z), camera.transform.position);
            var top = camera.transform.position;

            // The look-at switches the fixed view to Back; asking for the previous view then
            // returns to the top position, and a second request finds nothing saved.
            StudioUIManager.FireOnRequestCameraLookAt(new CameraLookAtArgs(new CameraTransform(new Vector3(0, 1, -5), FixedCameraViews.Back), true));
            Assert.True(StudioUIManager.config.FixedCameraView == FixedCameraViews.Back);
            StudioUIManager.FireOnRequestPreviousCameraView();
            Near(top, camera.transform.position);
            StudioUIManager.FireOnRequestPreviousCameraView(); // nothing saved any more: the camera stays
            Near(top, camera.transform.position);
        }

        [Fact]
        public async Task A_followed_actor_takes_the_camera_along_until_the_user_pans()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(actor));
            // Following starts from the camera's current position; moving the actor 1 along x
            // moves the camera by Vector3.right after one tick.
            Presenter.RequestCameraFollowSelectedItem();
            var start = camera.transform.position;
            actor.transform.localPosition = new System.Numerics.Vector3(1, 0, 0);
            UnityEngine.PlayerLoop.Tick();
            Near(start + Vector3.right, camera.transform.position);

            // A pan turns follow off, so a later actor move to x 3 leaves the camera where the pan
            // put it.
            camera.GetComponent<CameraNavigation>().PanCamera(new Vector2(10, 0));
            Assert.False(Presenter.IsCameraFollowActive);
            var panned = camera.transform.position;
            actor.transform.localPosition = new System.Numerics.Vector3(3, 0, 0);
            UnityEngine.PlayerLoop.Tick();
            Near(panned, camera.transform.position);
        }

        [Fact]
        public async Task Leaving_the_scene_canvas_turns_the_cameras_off_thickens_the_fog_and_uploads_a_thumbnail_of_the_scene()
        {
            await OpenScene();
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            // Mirroring shows as a negative [0,0] entry in the projection matrix once a tick has
            // run.
            StudioUIManager.config.sceneViewMirroredState.Value = true;
            UnityEngine.PlayerLoop.Tick();
            Assert.True(camera.projectionMatrix[0, 0] < 0);
            // Turning the ambient occlusion preference off deactivates the SSAO feature with no
            // tick in between.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isAmbientOcclusionEnabled.Value = false;
            Assert.False(occlusion.isActive);

            // The Dashboard canvas turns the camera off, sets fog density 0.06 and stores a
            // 512-wide thumbnail for this scene id; returning to Scene restores the camera and fog
            // density 0.03.
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
            Assert.False(camera.gameObject.activeSelf);
            Assert.Equal(0.06f, RenderSettings.fogDensity);
            Assert.False(StudioUIManager.config.sceneViewMirroredState.Value); // the thumbnail is taken unmirrored
            Assert.Equal(512, StudioUIManager.cache.DashboardSceneThumbnails[ActiveScene.sceneId].Texture2D.width);
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            Assert.True(camera.gameObject.activeSelf);
            Assert.Equal(0.03f, RenderSettings.fogDensity);
        }

        public override void Dispose()
        {
            Object.DestroyImmediate(stage); // no thumbnail upload after the test's server is gone
            base.Dispose();
        }
    }
}
