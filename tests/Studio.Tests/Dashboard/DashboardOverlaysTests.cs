/*
 * Checks that the dashboard loading overlay shows only some of the dashboard API's progress tasks.
 * A manager for the Dashboard loading group builds one entry for each task it shows. Each change
 * to the progressors list is followed by a tick before the overlay's visibility and the shared
 * active-progressor count are read.
 */
using System.Threading.Tasks;
using StudioRuntimes;
using Studio2.Scripts.Views.LoadingScreenView;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardOverlaysTests : DashboardTestBase
    {
        [Fact]
        public async Task Loading_overlay_shows_the_last_dashboard_task_with_its_progress_and_a_hint_and_ignores_other_tasks()
        {
            await Boot();
            var overlay = View.Create<LoadingScreenModalsManager>(m =>
            {
                Scene.Set(m, "canvasValue", LoadingScreenGroups.Dashboard);
                Scene.Set(m, "prefabSource", View.Prefab<LoadingModalScreenEntry>().gameObject);
            });
            var loaders = StudioUIManager.uiContextManager.totalCurrentlyActiveProgressors;
            // A create-scene task is added first, and the overlay must stay hidden for it.
            Runtime.dashboardAPI.progressors.Add(new StudioRuntimeTask("Creating scene", StudioRuntimeTaskId.CREATE_SCENE));
            PlayerLoop.Tick();
            Assert.False(overlay.IsLoadingOverlayVisible);

            var download = new StudioRuntimeTask("Downloading clip", StudioRuntimeTaskId.DOWNLOAD_MOTION_LIBRARY_CLIP);
            Runtime.dashboardAPI.progressors.Add(download);
            PlayerLoop.Tick();
            Assert.True(overlay.IsLoadingOverlayVisible);
            // Only the download task is counted as active, even though two tasks are in the list.
            Assert.Equal(1, loaders.Value);
            Assert.StartsWith("<b>", overlay.LoadingHintText);
            var entry = overlay.GetComponentInChildren<LoadingModalScreenEntry>();
            // Reporting progress updates the entry's bar in the same frame, with no tick needed.
            download.Report(0.5f);
            Assert.Equal(("Downloading clip", 0.5f), (entry.Title, entry.Progress));

            // Removing the task hides the overlay and sets the count back to zero.
            Runtime.dashboardAPI.progressors.Remove(download);
            PlayerLoop.Tick();
            Assert.False(overlay.IsLoadingOverlayVisible);
            Assert.Equal(0, loaders.Value);
        }
    }
}
