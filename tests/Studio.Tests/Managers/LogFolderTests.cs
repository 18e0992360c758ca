using System.IO;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Studio.Tests.Dashboard;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The help menu's log files entry: it opens Studio's log folder (here, with no file browser on this platform, it makes sure the folder is there).</summary>
    public class LogFolderTests : DashboardTestBase
    {
        [Fact]
        public async Task The_help_menus_log_files_entry_opens_the_log_folder_made_again_when_it_was_deleted_and_closes_the_menu()
        {
            await Boot();
            // Counts calls of the close-menu callback; opening the folder must close the menu
            // exactly once.
            int menuClosed = 0;
            var entry = View.Create<GenericHelpAndSupportEntry>();
            entry.Initialize(new StudioMixPanelTrackingManagerDummy(), Runtime.JalvorixDeviceManager, Runtime.sceneManager, () => menuClosed++);
            // Deleting the folder first makes the entry create it again rather than just find it.
            Directory.Delete(StudioRuntimeUnity.LogFilePath, true); // the user cleaned up their logs

            entry.OpenLogFilesFolder();
            Assert.True(Directory.Exists(StudioRuntimeUnity.LogFilePath));
            Assert.Equal(1, menuClosed);
            entry.Dispose();
        }
    }
}
