/*
 * Checks the updater against a local update server object. It publishes three releases around
 * current version 2.0, then checks discovery, the forced flag, the release notes,
 * download-and-apply and a version that is already current. Settings point the updater at the
 * server URL and a temp install folder. The test clears the shared settings first and Dispose
 * clears them again, since other "Settings" tests use the same store.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Stubs.UpdateServer;
using StudioRuntimes;
using Xunit;

namespace Studio.Tests.Runtime
{
    [Collection("Settings")]
    public class UpdaterTests : IDisposable
    {
        private readonly UpdateServerStandIn _server = new UpdateServerStandIn();
        private readonly string _install = Path.Combine(Path.GetTempPath(), "studio-install-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public async Task Newer_releases_are_found_and_the_newest_installs_forced_when_any_is()
        {
            SettingsManager.Current.Clear();
            // Backslashes become slashes so that a Windows path stays valid inside the JSON
            // string.
            SettingsManager.AddJson($"{{\"StudioUpdater\":{{\"Url\":\"{_server.BaseUrl}\",\"InstallDirectory\":\"{_install.Replace("\\", "/")}\"}}}}");
            _server.Publish("STUDIO", "LocalHost", new Version(2, 1), "Forced", "Fix", "Crash fix", Package("2.1"));
            _server.Publish("STUDIO", "LocalHost", new Version(2, 2), "UpdateRecommended", "Feature", "New panel", Package("2.2"));
            // 1.9 is below the current 2.0, so none of its text may appear in the notes.
            _server.Publish("STUDIO", "LocalHost", new Version(1, 9), "UpdateRequired", "Old", "", Package("1.9"));

            var updater = new StudioUpdater(SettingsManager.Current, new Version(2, 0), RmpUserPlatform.STUDIO, AuthEnvironment.LocalHost);
            string notes = await updater.GetVersionInfoAsync();
            Assert.True(updater.NewVersionAvailable);
            // The newest release, 2.2, is only recommended, yet the result is Forced because 2.1,
            // also newer than 2.0, is forced.
            Assert.Equal(new Version(2, 2), updater.LatestVersionInfo.Version);
            Assert.Equal(IVersionInfo.VersionUpdateType.Forced, updater.LatestVersionInfo.UpdateType);
            Assert.Contains("Crash fix", notes);
            Assert.DoesNotContain("Old", notes);

            long read = 0;
            // The progress callback keeps the last byte count; default means no cancellation.
            await updater.DownloadAndApplyToCurrentDirectoryAsync(p => read = p.BytesRead, default);
            // The 2.2 package is unpacked into the install folder.
            Assert.Equal("2.2", File.ReadAllText(Path.Combine(_install, "version.txt")));
            Assert.True(read > 0);
            Assert.True(File.Exists(Path.Combine(updater.TestApplyDownloadInNewDirectory(), "version.txt")));

            var current = new StudioUpdater(SettingsManager.Current, new Version(2, 2), RmpUserPlatform.STUDIO, AuthEnvironment.LocalHost);
            // At 2.2 there is nothing newer, so the notes are empty.
            Assert.Equal("", await current.GetVersionInfoAsync());
            Assert.False(current.NewVersionAvailable);
        }

        /// <summary>
        /// Builds an in-memory zip holding version.txt. The archive must be disposed before ToArray
        /// so it finishes writing, and ToArray still works after the archive has closed the memory
        /// stream.
        /// </summary>
        private static byte[] Package(string version)
        {
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("version.txt").Open()))
                writer.Write(version);
            return stream.ToArray();
        }

        public void Dispose()
        {
            // Stops the server and clears the shared settings for the next test in the collection.
            _server.Dispose();
            SettingsManager.Current.Clear();
        }
    }
}
