/*
 * Opens a scene and checks that the crash report metadata carries its scene id, then the id of a
 * newly created project once that project is selected. Both keys read back null after the project
 * is cleared and the scene is unloaded.
 */
using System.Threading.Tasks;
using Studio.Tests.Support;
using UnityEngine.CrashReportHandler;
using Xunit;

namespace Studio.Tests.Managers
{
    public class CrashMetadataTests : SceneTestBase
    {
        [Fact]
        public async Task Crash_reports_name_the_open_scene_and_selected_project_and_forget_them_when_closed()
        {
            await OpenScene();
            Assert.Equal(ActiveScene.sceneId.Value, CrashReportHandler.GetUserMetadata("sceneId"));
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "Q");

            StudioUIManager.SelectProject(project);
            Assert.Equal(project.project_id.Value, CrashReportHandler.GetUserMetadata("projectId"));
            StudioUIManager.ClearSelectedProject();
            Runtime.UnloadScene(ActiveScene.sceneId);
            ActiveScene = null;
            Assert.Null(CrashReportHandler.GetUserMetadata("projectId"));
            Assert.Null(CrashReportHandler.GetUserMetadata("sceneId"));
        }
    }
}
