/*
 * Gets and uploads scene thumbnails as raw image bytes; GetThumbnailForScene may later pass a
 * newer image to its callback.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>Scene thumbnails of the dashboard.</summary>
    public interface ISceneAssetDownloader
    {
        Task<byte[]> GetThumbnailForScene(RmpScene scene, Action<byte[]> onThumbnailUpdated);
        Task UploadSceneThumbnailAsync(SceneId sceneId, ProjectId projectId, TeamId teamId, byte[] image);
    }
}
