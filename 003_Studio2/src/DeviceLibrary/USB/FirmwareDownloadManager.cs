/*
 * Fills the user's firmware folder in two steps: first from the firmware shipped with Studio, then
 * from a server index for the given driver version. Both steps only add files whose names are
 * missing and never overwrite a file already there, so a name present in the folder is never
 * replaced.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace DeviceLibrary.USB
{
    /// <summary>Keeps the user's firmware folder holding the newest firmware: the files shipped with Studio, then the
    /// ones published for the device service's version.</summary>
    public static class FirmwareDownloadManager
    {
        private static readonly HttpClient s_httpClient = new HttpClient();

        /// <summary>Copies the shipped firmware files the user's folder lacks.</summary>
        public static void CopyStudioFirmwaresIfNeedIt(ILogger logger, string studioFolder, string userFolder)
        {
            // The user folder is created even when there is no shipped folder; only .bin files at
            // the top of the shipped folder are copied.
            Directory.CreateDirectory(userFolder);
            if (!Directory.Exists(studioFolder))
                return;
            foreach (string file in Directory.GetFiles(studioFolder, "*.bin"))
            {
                string target = Path.Combine(userFolder, Path.GetFileName(file));
                if (File.Exists(target))
                    continue;
                File.Copy(file, target);
                logger.Information("Copied firmware {File}", Path.GetFileName(file));
            }
        }

        /// <summary>Downloads the firmware files listed at "&lt;Url&gt;/&lt;driverVersion&gt;/index.json" that the folder lacks.</summary>
        public static async Task CheckAndDownloadNewFirmwares(ILogger logger, FirmwareManager firmwareManager, string driverVersion, string userFolder)
        {
            string url = firmwareManager.config.Url;
            // With no configured URL nothing is fetched and the folder is not created.
            if (string.IsNullOrEmpty(url))
                return;
            Directory.CreateDirectory(userFolder);
            try
            {
                // A trailing slash on the URL is dropped, so the driver version always follows a
                // single slash.
                string baseUrl = $"{url.TrimEnd('/')}/{driverVersion}";
                string[] files = JsonConvert.DeserializeObject<string[]>(await s_httpClient.GetStringAsync(baseUrl + "/index.json")) ?? Array.Empty<string>();
                // An index entry is fetched only if it is a bare file name with no folder part,
                // FirmwareFile.TryRead returns something for it, and the folder lacks it; a null
                // index counts as empty.
                foreach (string file in files.Where(f => Path.GetFileName(f) == f && FirmwareFile.TryRead(f) != null && !File.Exists(Path.Combine(userFolder, f))))
                {
                    // Each file is fetched in full before it is written, one after another; an
                    // HTTP failure ends the loop but keeps the files already saved.
                    await File.WriteAllBytesAsync(Path.Combine(userFolder, file), await s_httpClient.GetByteArrayAsync($"{baseUrl}/{file}"));
                    logger.Information("Downloaded firmware {File}", file);
                }
            }
            catch (HttpRequestException e)
            {
                logger.Warning(e, "Could not check for new firmware");
            }
        }
    }
}
