/*
 * Checks an update server for releases newer than the running one and installs the newest.
 * GetVersionInfoAsync must run first, because it sets LatestVersionInfo, which
 * DownloadAndApplyToCurrentDirectoryAsync needs. That method streams the package into a temporary
 * zip while reporting progress, then unpacks it over the install directory.
 * TestApplyDownloadInNewDirectory unpacks the same zip into a fresh temporary folder.
 * StartNewStudioAndQuit launches the installed executable and ends the running program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes
{
    /// <summary>Asks the update server (setting StudioUpdater:Url) for the releases of this platform and environment,
    /// and installs the newest: its package is downloaded and unpacked over the install directory
    /// (StudioUpdater:InstallDirectory, by default the program's own).</summary>
    public class StudioUpdater
    {
        /// <summary>
        /// All instances share this one client, so connections are reused across version checks and
        /// package downloads.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();
        private readonly string _url;
        private readonly Version _currentVersion;
        private readonly string _installDirectory;
        private readonly string _executable;
        private string _downloadedPackage;

        public bool NewVersionAvailable { get; private set; }
        public VersionInfo LatestVersionInfo { get; private set; }

        public StudioUpdater(ISettings settings, Version currentVersion, RmpUserPlatform platform, AuthEnvironment environment)
        {
            // The trailing slash is trimmed before the parts are joined, so a Url of "X/" with
            // platform P and environment E gives "X/P/E".
            _url = $"{settings.GetValue<string>("StudioUpdater:Url")?.TrimEnd('/')}/{platform}/{environment}";
            _currentVersion = currentVersion;
            // Falls back to the running program's base directory when the setting is absent.
            _installDirectory = settings.GetValue("StudioUpdater:InstallDirectory", AppContext.BaseDirectory);
            _executable = settings.GetValue("StudioUpdater:Executable", "Studio");
        }

        /// <summary>Reads the releases newer than this one. The update is forced when any of them is, else required
        /// when any is; the answer is the release notes of all of them, newest first.</summary>
        public async Task<string> GetVersionInfoAsync()
        {
            JArray releases = JArray.Parse(await s_httpClient.GetStringAsync(_url + "/versions.json"));
            // Keeps only the releases above the current version, newest first: with current 1.2
            // and releases 1.1, 1.3 and 1.4, the list is 1.4, 1.3.
            List<VersionInfo> newer = releases.Select(VersionInfo.FromJson).Where(v => v.Version > _currentVersion).OrderByDescending(v => v.Version).ToList();
            NewVersionAvailable = newer.Count > 0;
            if (!NewVersionAvailable)
                return string.Empty;
            LatestVersionInfo = newer[0];
            // The newest release takes the largest UpdateType among all the newer ones, so an
            // intermediate release's type still counts when only the newest is installed.
            LatestVersionInfo.UpdateType = newer.Max(v => v.UpdateType);
            // Each release becomes its version in bold tags followed by its title and description,
            // and break tags separate the releases, newest first.
            return string.Join("<br>", newer.Select(v => $"<b>{v.Version}</b> {v.Title}: {v.Description}"));
        }

        public async Task DownloadAndApplyToCurrentDirectoryAsync(Action<DownloadProgress> progress, CancellationToken cancellationToken)
        {
            // Needs an earlier GetVersionInfoAsync call that found a newer release.
            if (LatestVersionInfo == null)
                throw new InvalidOperationException("No newer version to install");
            // The path is kept in a field for TestApplyDownloadInNewDirectory. File.Create below
            // truncates an earlier download of the same version.
            _downloadedPackage = Path.Combine(Path.GetTempPath(), $"studio-{LatestVersionInfo.Version}.zip");
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks instead of being buffered whole.
            using (HttpResponseMessage response = await s_httpClient.GetAsync(LatestVersionInfo.PackageUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                // Null when the server sends no Content-Length, in which case each progress report
                // carries only the byte count.
                long? total = response.Content.Headers.ContentLength;
                await using Stream input = await response.Content.ReadAsStreamAsync(cancellationToken);
                await using FileStream output = File.Create(_downloadedPackage);
                var buffer = new byte[81920];
                long read = 0;
                int count;
                // Each chunk of up to 81920 bytes is written and then reported: a 200000-byte
                // package gives three reports, at 81920, 163840 and 200000 bytes.
                while ((count = await input.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, count), cancellationToken);
                    read += count;
                    progress?.Invoke(new DownloadProgress(read, total));
                }
            }
            // Runs after the streams are disposed at the end of the using block, so the zip is
            // complete on disk. Existing files are overwritten, and files absent from the package
            // stay.
            ZipFile.ExtractToDirectory(_downloadedPackage, _installDirectory, true);
        }

        /// <summary>Unpacks the downloaded package into a new directory, which fails when the package is broken.</summary>
        public string TestApplyDownloadInNewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "studio-update-test-" + Guid.NewGuid().ToString("N"));
            // Needs the package path set by an earlier download. The GUID name gives a new empty
            // folder on each call, and the caller receives its path.
            ZipFile.ExtractToDirectory(_downloadedPackage, directory);
            return directory;
        }

        public void StartNewStudioAndQuit()
        {
            // UseShellExecute lets the operating system resolve and start the file.
            Process.Start(new ProcessStartInfo(Path.Combine(_installDirectory, _executable)) { UseShellExecute = true });
            UnityEngine.Application.Quit();
        }
    }
}
