/*
 * Uploads a scene's serialized world to a signed URL obtained from the team API, and downloads it
 * back. Upload wraps the work in a one-item SyncedScene, raises onSyncingStarted, and moves the
 * item through UPLOADING to SYNCED or FAILED. It ends with onSyncingCompleted, which carries the
 * elapsed time and size. RequestSync starts an upload without awaiting it. Download requests its
 * URL the same way Upload does, so both address the same stored world.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using Serilog;
using StudioRuntimes.FileAPI.Scene;

namespace StudioRuntimes.Syncing
{
    /// <summary>Keeps a copy of each scene's world in the team's file store (the "world" change of the scene), so the
    /// scene opens on another computer, and fetches it back.</summary>
    public class SceneSyncing
    {
        private const string WORLD_CHANGE_ID = "world";
        /// <summary>
        /// One client, shared by all instances, for the PUT and GET requests.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();

        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;
        private readonly Func<SceneId, World> _getWorld;

        public event EventHandler<SyncedScene> onSyncingStarted;
        public event EventHandler<SyncingCompletedArgs> onSyncingCompleted;

        public SceneSyncing(ILogger logger, TeamApi teamApi, Func<SceneId, World> getWorld)
        {
            _logger = logger.ForContext<SceneSyncing>();
            _teamApi = teamApi;
            _getWorld = getWorld;
        }

        /// <summary>Uploads the open scene's world now.</summary>
        public void RequestSync(SceneAPI sceneAPI, TeamId teamId, ProjectId projectId, SceneId sceneId)
        {
            // When there is no world for the scene, nothing is uploaded and no events fire.
            World world = _getWorld(sceneId);
            if (world != null)
                Upload(teamId, projectId, sceneId, world).FireAndForgetExecute();
        }

        /// <summary>Uploads the world as it is at the call.</summary>
        public async Task<bool> Upload(TeamId teamId, ProjectId projectId, SceneId sceneId, World world)
        {
            // Serializing before any await fixes the uploaded content to the world's state at the
            // call, even if the world changes during the upload.
            byte[] bytes = WorldSerializer.SerializeToBytes(world);
            var started = DateTime.UtcNow;
            bool success = false;
            // Each upload creates a fresh SyncedScene, and listeners of onSyncingStarted subscribe
            // to its item's events.
            var synced = new SyncedScene(projectId, sceneId);
            SyncingSceneItem item = synced.Add(new RmpScene { team_id = teamId, project_id = projectId, scene_id = sceneId, name = world.Name });
            onSyncingStarted?.Invoke(this, synced);
            item.SetStatus(SyncItemStatus.UPLOADING);
            try
            {
                string url = await WorldUrl(teamId, projectId, sceneId);
                // A null URL leaves success false, which ends in FAILED below.
                if (url != null)
                {
                    var response = await s_httpClient.PutAsync(url, new ByteArrayContent(bytes));
                    success = response.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Uploading the scene {SceneId} failed", sceneId?.Value);
                item.SetStatus(SyncItemStatus.FAILED, e);
            }
            // An exception has already set FAILED with its own error; the status check keeps that
            // error instead of replacing it with the generic refusal.
            if (success)
                item.SetStatus(SyncItemStatus.SYNCED);
            else if (item.status != SyncItemStatus.FAILED)
                item.SetStatus(SyncItemStatus.FAILED, new InvalidOperationException("The file store refused the scene"));
            // A 5000-byte world uploaded in 350 ms reports 350 and 5000; a failure reports 0
            // bytes.
            onSyncingCompleted?.Invoke(this, new SyncingCompletedArgs((long)(DateTime.UtcNow - started).TotalMilliseconds, nameof(SceneSyncing), success, success ? bytes.Length : 0));
            return success;
        }

        /// <summary>The scene's world from the file store; null when none was uploaded or the store cannot be reached.</summary>
        public async Task<World> Download(TeamId teamId, ProjectId projectId, SceneId sceneId)
        {
            try
            {
                string url = await WorldUrl(teamId, projectId, sceneId);
                if (url == null)
                    return null;
                var response = await s_httpClient.GetAsync(url);
                // A non-success response gives null. A deserialization error is caught below and
                // also gives null.
                return response.IsSuccessStatusCode ? WorldSerializer.DeserializeFromBytes(await response.Content.ReadAsByteArrayAsync()) : null;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Downloading the scene {SceneId} failed", sceneId?.Value);
                return null;
            }
        }

        /// <summary>
        /// The world is stored as the scene's asset change "world", under an asset id made from the
        /// scene id's value.
        /// </summary>
        private Task<string> WorldUrl(TeamId teamId, ProjectId projectId, SceneId sceneId) =>
            _teamApi.GetSignedUploadUrlAssetChanges(new RmpGetUploadUrlAssetChangesInput
            {
                team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = AssetId.FromString(sceneId.Value), change_id = WORLD_CHANGE_ID,
            });
    }
}
