using System.Linq;
using System.Threading.Tasks;
using global::GarmeDor.models.assets;
using Studio.Tests.Dashboard;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.SceneView.UI;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>What StudioRuntimeUnity does for the views with scenes: opening, refreshing or closing on another run's change, copying.</summary>
    public class ReactionsTests : DashboardTestBase
    {
        [Fact]
        public async Task Another_run_changing_the_open_scene_offers_a_refresh_that_reopens_it_with_the_change_or_closes_it()
        {
            await Boot();
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            Button refresh = View.Create<Button>(), close = View.Create<Button>();
            var popup = OnCanvas<RefreshCloseScenePopupPanel>(p => { Scene.Set(p, "_refreshButton", refresh); Scene.Set(p, "_closeSceneButton", close); });
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");
            _ = StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW);
            await SceneOpened(scene);
            var first = Runtime.sceneManager.GetActiveIStudioScene();
            var other = await NewRuntime();
            Assert.True(await other.loginAPI.SignInWithRefreshToken());
            var otherScene = await other.OpenScene(scene.team_id, scene.project_id, scene.scene_id, null, false, false);

            var actor = await otherScene.CreateDefaultAsset(RmpAssetType.Person);
            await Until(() => popup.IsVisible);
            Scene.Click(refresh);
            await SceneOpened(scene);
            Assert.False(popup.IsVisible);
            Assert.NotSame(first, Runtime.sceneManager.GetActiveIStudioScene()); // loaded anew

            otherScene.RenameEntity(otherScene.world.RootEntities.Single(e => e.guid == actor.guid), "Bo");
            await Until(() => popup.IsVisible);
            Scene.Click(close);
            Assert.Null(Runtime.sceneManager.GetActiveIStudioScene());
            Assert.Equal(MainStudioCanvas.Dashboard, StudioUIManager.uiContextManager.mainStudioCanvas.Value);
        }

        [Fact]
        public async Task Copying_a_scene_lists_the_copy_in_the_project_and_copying_one_gone_fails_with_its_error_code()
        {
            await Boot();
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");

            await StudioRuntimeUnity.CopyScene("Walk copy", scene);
            await Until(() => Runtime.dashboardAPI.dashboardData.projectScenes[project.project_id].Any(s => s.name == "Walk copy"));

            var gone = new global::GarmeDor.models.RmpScene { team_id = scene.team_id, project_id = project.project_id, scene_id = global::GarmeDor.models.ValueObjects.SceneId.FromString(System.Guid.NewGuid().ToString()) };
            var log = typeof(StudioRuntimeUnity).GetField("s_logger", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            log.SetValue(null, Logger); // as the start sets it
            try { Assert.Equal(ErrorCode.COPY_SCENE_FAILED, (await Assert.ThrowsAsync<ErrorCodeException>(() => StudioRuntimeUnity.CopyScene("Lost copy", gone))).errorCode); }
            finally { log.SetValue(null, null); }
        }
    }
}
