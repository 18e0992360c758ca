/*
 * Checks that the static StudioRuntimeUnity members the UI calls reach the booted runtime
 * instance. It covers the recording and calibration flags, plan-limited export options, the export
 * scheduler, the team settings URL, and pairing a phone app with command API details. Each test
 * awaits Boot from DashboardTestBase first, since every static call reads the runtime that Boot
 * sets up.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using EntitiesExporters.Export;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;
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
            // A single False over the OR fails if either flag stays set after stopping and
            // uncalibrating.
            Assert.False(Runtime.isRecording || Runtime.isCalibrating);

            var options = new ExportOptions { Framerate = 120d, ExportMesh = true };
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(ref options); // the free plan has no advanced options
            // Both requested values are overwritten by the plan defaults: 120 fps comes back as 30
            // and mesh export true comes back as false.
            Assert.Equal((30d, false), (options.Framerate, options.ExportMesh));
            // Assert.Same checks reference identity, so the static getter must hand out the
            // runtime's own scheduler object.
            Assert.Same(Runtime.exportClipScheduler, StudioRuntimeUnity.GetExportScheduler());
            // Only the suffix is compared, so any base URL passes as long as it carries the
            // currently selected team id.
            Assert.EndsWith($"/teams/{Runtime.teamAPI.selectedTeamId.Value}/settings", StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
        }

        [Fact]
        public async Task Pairing_the_phone_app_gives_it_the_command_api_key_and_port_and_the_signed_in_user()
        {
            await Boot();
            using var prefs = new TempPrefs();
            var saved = StudioRuntimeUnity.mixPanelTrackingManager;
            // The static tracking manager is replaced for the duration and put back in finally, so
            // the dummy does not stay in place for other tests even when an assertion fails.
            StudioRuntimeUnity.mixPanelTrackingManager = new StudioMixPanelTrackingManagerDummy();
            try
            {
                // A free port keeps the command API from clashing with another listener on the
                // machine.
                int port = BootedStudioTests.FreePort();
                Runtime.StartCommandApi("secret", port);
                StudioRuntimeUnity.studioSettingsOptions.commandApiKey.Value = "my-key";
                var phone = new RemoteAppDevice(new SimulatedDevice(SimulatedDeviceKind.PhoneApp, "phone-1", "Phone", 1, 1));

                await StudioRuntimeUnity.PairToRemoteDevice(phone);
                Assert.True(phone.isPaired);
                // The phone receives the key set in studio settings ("my-key"), not the "secret"
                // passed to StartCommandApi, together with the signed-in user's id.
                Assert.Equal(("my-key", Runtime.loginAPI.user.userId.Value), (phone.device.CommandApiKey, phone.device.PairedUserId));
                Assert.Equal(port, phone.pairCommunicationEndpoint.Port);
            }
            finally
            {
                // The command API is stopped before the tracking manager is restored, mirroring
                // the setup order in reverse.
                Runtime.StopCommandApi();
                StudioRuntimeUnity.mixPanelTrackingManager = saved;
            }
        }
    }
}
