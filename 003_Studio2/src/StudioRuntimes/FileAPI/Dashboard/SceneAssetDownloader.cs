/*
 * Reads a scene's thumbnail from the cache folder, one file per scene id, while a download from
 * the URL TeamApi gives starts at the same time. With no cached file, the caller waits for the
 * download, which is then cached. With a cached file, the caller gets it at once, and a
 * continuation later stores and reports a download that differs. Uploads write the cache first and
 * then send the image base64-encoded through TeamApi.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>Scene thumbnails from the team's CDN, kept in a local cache folder: the cached image is answered at
    /// once, and a newer one from the CDN is handed to the callback when it differs.</summary>
    public class SceneAssetDownloader : ISceneAssetDownloader
    {
        /// <summary>
        /// One HttpClient is shared by every instance and every download.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();
        private readonly TeamApi _teamApi;
        private readonly string _cacheFolder;

        public SceneAssetDownloader(TeamApi teamApi, string cacheFolder)
        {
            _teamApi = teamApi;
            _cacheFolder = cacheFolder;
            // Creates the folder if it is missing, so a path that cannot be created fails here in
            // the constructor.
            Directory.CreateDirectory(cacheFolder);
        }

        public async Task<byte[]> GetThumbnailForScene(RmpScene scene, Action<byte[]> onThumbnailUpdated)
        {
            string cachePath = Path.Combine(_cacheFolder, scene.scene_id.Value + ".jpg");
            byte[] cached = File.Exists(cachePath) ? await File.ReadAllBytesAsync(cachePath) : null;
            // The download starts even when a cached copy exists, so the cache can be refreshed in
            // the background.
            Task<byte[]> download = Download(_teamApi.GetThumbnailURLForScene(scene.scene_id));
            if (cached == null)
            {
                byte[] downloaded = await download;
                if (downloaded != null)
                    await File.WriteAllBytesAsync(cachePath, downloaded);
                return downloaded;
            }

            // Not awaited. The continuation runs only when the download completed without fault,
            // and a null or byte-identical image changes nothing.
            _ = download.ContinueWith(async t =>
            {
                if (t.Result == null || t.Result.SequenceEqual(cached))
                    return;
                await File.WriteAllBytesAsync(cachePath, t.Result);
                onThumbnailUpdated?.Invoke(t.Result);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            return cached;
        }

        public async Task UploadSceneThumbnailAsync(SceneId sceneId, ProjectId projectId, TeamId teamId, byte[] image)
        {
            await File.WriteAllBytesAsync(Path.Combine(_cacheFolder, sceneId.Value + ".jpg"), image);
            await _teamApi.UploadSceneOrProjectThumbnail(new RmpProjectSceneThumbnailInput
            {
                scene_id = sceneId, project_id = projectId, team_id = teamId, base64_string = Convert.ToBase64String(image), is_scene_thumb = true,
            });
        }

        private static async Task<byte[]> Download(string url)
        {
            try
            {
                using HttpResponseMessage response = await s_httpClient.GetAsync(url);
                // A non-success status gives null, like a request error below, so callers treat
                // both as no image.
                return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
