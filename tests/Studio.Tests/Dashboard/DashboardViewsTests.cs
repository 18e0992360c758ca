/*
 * Boots the dashboard runtime, builds single views and drives them only through their public
 * calls: the panel manager through a tab selection and then a team change, and the help entry
 * through two toggles of device driver recording. After every step the test checks the view's
 * exposed state and, where it matters, the runtime's.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using StudioRuntimes;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardViewsTests : DashboardTestBase
    {
        [Fact]
        public async Task Dashboard_tabs_switch_panels_and_a_team_change_goes_home_with_its_name()
        {
            await Boot();
            var tabs = View.Create<DashboardPanelManager>();

            tabs.SetSelectedPanel(DashboardPanelsEnum.Projects);
            Assert.True(tabs.ProjectPanelSelected);
            Assert.True(tabs.NewProjectButtonAvailable);
            Assert.Null(tabs.PanelUnavailableText);

            // Reselecting the team that is already selected is enough here: the test expects the
            // panel manager to return to Home and show that team's name.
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

            // The first toggle must reach the device manager's motion engine, not only change the
            // entry's label.
            entry.ToggleDriverRecording();
            Assert.True(Runtime.JalvorixDeviceManager.MotionEngine.IsDriverRecordingEnabled);
            Assert.Equal("Stop device recording", entry.DriverRecordingText);

            // The second toggle turns recording back off and is checked on the entry's own flag.
            entry.ToggleDriverRecording();
            Assert.False(entry.IsDriverRecordingEnabled);
        }
    }
}
