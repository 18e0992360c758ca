using System.Threading.Tasks;
using EntitiesExporters.Export;
using Studio.Tests.Dashboard;
using Xunit;

namespace Studio.Tests.Managers
{
    public class RuntimeFacadeTests : DashboardTestBase
    {
        [Fact]
        public async Task The_ui_marks_recording_and_calibration_and_gets_plan_limited_export_options_through_the_runtime()
        {
            await Boot();
            StudioRuntimeUnity.MarkStartRecording();
            StudioRuntimeUnity.MarkCalibrating(true);
            Assert.True(Runtime.isRecording && Runtime.isCalibrating);
            StudioRuntimeUnity.MarkStopRecording();
            StudioRuntimeUnity.MarkCalibrating(false);
            Assert.False(Runtime.isRecording || Runtime.isCalibrating);

            var options = new ExportOptions { Framerate = 120d, ExportMesh = true };
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(ref options); // the free plan has no advanced options
            Assert.Equal((30d, false), (options.Framerate, options.ExportMesh));
            Assert.Same(Runtime.exportClipScheduler, StudioRuntimeUnity.GetExportScheduler());
            Assert.EndsWith($"/teams/{Runtime.teamAPI.selectedTeamId.Value}/settings", StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
        }
    }
}
