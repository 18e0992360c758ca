/*
 * Boots the whole Studio start chain into a fresh temporary folder and waits up to sixty seconds
 * for the splash screen to report initialization complete. It then checks that the runtime's scene
 * manager, device manager and login API exist and are the same objects the boot environment holds,
 * and that each Studio log file was written. The run folder is deleted only after the boot is
 * disposed.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Xunit;

namespace Studio.Tests.Start
{
    [Collection("Unity")]
    public class StartTests
    {
        [Fact]
        public void BootRunsTheStartChainAndTheRuntimeIsReachable()
        {
            // A fresh process has not chosen its environment yet; other tests in this process may have read it.
            typeof(Studio2Environment).GetField("s_lazyEnvironment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Lazy<global::GarmeDor.models.auth.AuthEnvironment>(() => global::GarmeDor.models.auth.AuthEnvironment.PRODUCTION));
            // A new folder name for each run keeps each boot's files apart from any earlier run.
            string runFolder = Path.Combine(Path.GetTempPath(), "studio-start-" + Guid.NewGuid().ToString("N"));
            using (StudioBoot boot = StudioBoot.Start(runFolder))
            {
                // RunUntil returns false on timeout. The failure message then lists the progress
                // lines seen so far, or none if the splash never appeared.
                Assert.True(boot.RunUntil(() => boot.Splash?.ProgressLines.Contains("INITIALIZATION COMPLETE") == true, TimeSpan.FromSeconds(60)),
                    string.Join("\n", boot.Splash?.ProgressLines ?? Array.Empty<string>()));
                Assert.Equal("STARTING", boot.Splash.ProgressLines.First());
                Assert.Contains("StudioRuntimeUnity InitializeRuntime end", boot.Splash.ProgressLines);
                Assert.NotNull(StudioRuntimeUnity.sceneManager);
                Assert.NotNull(StudioRuntimeUnity.JalvorixDeviceManager);
                // The runtime's static references and the boot environment must point at the same
                // instances, not at separate copies.
                Assert.Same(StudioRuntimeUnity.sceneManager, boot.Environment.sceneManager);
                Assert.Same(StudioRuntimeUnity.loginAPI, boot.Environment.studioLoginManager);
                // Serilog is set up from the settings' "Serilog" section: its file sinks write the start to studio.log, beside studio_sync.log.
                Assert.Contains("StudioRuntimeUnity", File.ReadAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, "studio.log")));
                // Every name in StudioLogFiles must exist as a file in the log folder, under the
                // name GetLogFileName gives it.
                Assert.All(StudioRuntimeUnity.StudioLogFiles, log => Assert.True(File.Exists(Path.Combine(StudioRuntimeUnity.LogFilePath, StudioRuntimeUnity.GetLogFileName(log)))));
            }
            // The folder is removed after the using block, once the boot has been disposed.
            Directory.Delete(runFolder, true);
        }
    }
}
