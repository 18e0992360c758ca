/*
 * Checks the timed scene-open metric. A MixpanelEventProcessor storing into a temp folder replaces
 * StudioRuntimeUnity's static publisher, and a fresh tracking manager replaces its tracking
 * manager. Opening a new scene must store exactly one "openscene_operation" event flagged is_lpm,
 * carrying status, scene id, clip count, event version and a positive elapsed time. Opening the
 * scene again while it is open must store nothing more. The publisher is reset to null in finally
 * so this temp store does not stay wired into the static runtime for later tests.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Studio2.Scripts.Managers;
using Newtonsoft.Json.Linq;
using Studio.Tests.Dashboard;
using Studio2.Scripts.Views.SceneView.UI;
using StudioRuntimes.Mixpanel;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The timed-operation metric StudioRuntimeUnity posts for opening a scene, through the analytics event store.</summary>
    public class LiveProductionMetricTests : DashboardTestBase
    {
        [Fact]
        public async Task Opening_a_scene_posts_its_open_time_and_contents_and_opening_it_again_while_open_posts_nothing()
        {
            await Boot();
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            var events = new MixpanelEventProcessor(Directory.CreateTempSubdirectory().FullName);
            (StudioRuntimeUnity.mixpanelEventPublisher, StudioRuntimeUnity.mixPanelTrackingManager) = (events, new StudioMixPanelTrackingManager("client"));
            try
            {
                var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
                var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");
                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW);
                // Single throws when there is no match or more than one, so this line also proves
                // that the first open stored exactly one LPM open event.
                var opened = JObject.Parse(events.ReadStored().Single(e => e.event_name == "openscene_operation" && e.is_lpm).event_properties);
                // The scene was just created, so it has no clips: no_clips is 0.
                Assert.Equal(("success", scene.scene_id.Value, 0, 1), ((string)opened["status"], (string)opened["scene_id"], (int)opened["no_clips"], (int)opened["event_version"]));
                Assert.True((double)opened["time_ms"] > 0);

                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW); // the open scene again: shown, not reopened
                // This count covers every openscene_operation event, LPM or not, so any event from
                // the second open would make it two.
                Assert.Single(events.ReadStored(), e => e.event_name == "openscene_operation");
            }
            finally { StudioRuntimeUnity.mixpanelEventPublisher = null; }
        }
    }
}
