using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using GarmeDor.models;
using TMPro;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Studio2.Scripts.Views.LoadingScreenView;
using StudioRuntimes;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardViewsTests : DashboardTestBase
    {
        [Fact]
        public async Task Loading_overlay_shows_a_dashboard_task_with_a_hint_and_ignores_other_tasks()
        {
            await Boot();
            var overlay = View.Create<LoadingScreenModalsManager>(m => Scene.Set(m, "prefabSource", Template<LoadingModalScreenEntry>()));
            var download = new StudioRuntimeTask("Downloading clip", StudioRuntimeTaskId.DOWNLOAD_MOTION_LIBRARY_CLIP);

            Runtime.dashboardAPI.progressors.Add(new StudioRuntimeTask("Creating scene", StudioRuntimeTaskId.CREATE_SCENE));
            Assert.False(overlay.IsLoadingOverlayVisible);

            Runtime.dashboardAPI.progressors.Add(download);
            Assert.True(overlay.IsLoadingOverlayVisible);
            Assert.Contains("</b> ", overlay.LoadingHintText);

            Runtime.dashboardAPI.progressors.Remove(download);
            Assert.False(overlay.IsLoadingOverlayVisible);
        }

        [Fact]
        public async Task Dashboard_tabs_switch_panels_and_a_team_change_goes_home_with_its_name()
        {
            await Boot();
            View.Create<Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager>();
            var tabs = View.Create<DashboardPanelManager>();

            tabs.SetSelectedPanel(DashboardPanelsEnum.Projects);
            Assert.True(tabs.ProjectPanelSelected);
            Assert.True(tabs.NewProjectButtonAvailable);
            Assert.Null(tabs.PanelUnavailableText);

            await Runtime.teamAPI.SelectTeam(Runtime.teamAPI.selectedTeamId);
            Assert.True(tabs.HomePanelSelected);
            Assert.Equal(Runtime.teamAPI.GetTeam(Runtime.teamAPI.selectedTeamId).name, tabs.TeamName);
        }

        [Fact]
        public async Task Help_entry_starts_and_stops_the_device_driver_debug_recording()
        {
            await Boot();
            var entry = View.Create<GenericHelpAndSupportEntry>();
            entry.Initialize(new StudioMixPanelTrackingManagerDummy(), Runtime.JalvorixDeviceManager, Runtime.sceneManager, () => { });
            Assert.Equal("Start device recording", entry.DriverRecordingText);

            entry.ToggleDriverRecording();
            Assert.True(Runtime.JalvorixDeviceManager.MotionEngine.IsDriverRecordingEnabled);
            Assert.Equal("Stop device recording", entry.DriverRecordingText);

            entry.ToggleDriverRecording();
            Assert.False(entry.IsDriverRecordingEnabled);
        }

        [Fact]
        public async Task New_project_panel_refuses_an_empty_name_and_creates_a_named_project()
        {
            await Boot();
            var panel = View.Create<CreateUpdateDashboardAssetPanel>();
            var added = new TaskCompletionSource<RmpProject>();
            Runtime.dashboardAPI.onProjectAdded += (_, project) => added.TrySetResult(project);

            panel.OpenCreateUpdateProjectPanel(ActionType.CREATE, Runtime.loginAPI.user);
            Assert.Equal("Please enter a name", panel.ErrorMessage);
            panel.CreateOrUpdate();
            Assert.False(added.Task.IsCompleted);

            Get<TMP_InputField>(panel, "nameInputField").text = "Shoot day";
            Assert.False(panel.HasError);
            panel.CreateOrUpdate();
            Assert.Equal("Shoot day", (await Within(added)).name);
        }
    }
}
