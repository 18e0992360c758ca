using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Scene
{
    /// <summary>One scene's link to the team API: its assets' events, and whether others changed it.</summary>
    public class SceneAPI : IDisposable
    {
        private readonly TeamApi _teamApi;
        private readonly Dictionary<AssetId, int> _localChanges = new Dictionary<AssetId, int>(); // each write echoes once

        public event EventHandler RemoteChangesDetected;
        /// <summary>The asset another user changed.</summary>
        public event EventHandler<RmpAsset> onRemoteAssetChanged;

        public TeamId teamId { get; }
        public ProjectId projectId { get; }
        public SceneId sceneId { get; }

        public SceneAPI(TeamApi teamApi, TeamId teamId, ProjectId projectId, SceneId sceneId)
        {
            _teamApi = teamApi;
            this.teamId = teamId;
            this.projectId = projectId;
            this.sceneId = sceneId;
        }

        /// <summary>Notes that this program itself writes the asset, so its echoed event is not taken for a remote change.</summary>
        public void MarkLocalChange(AssetId assetId)
        {
            lock (_localChanges)
                _localChanges[assetId] = _localChanges.GetValueOrDefault(assetId) + 1;
        }

        /// <summary>Listens to the scene's asset events; an event for an asset this program did not write raises
        /// RemoteChangesDetected.</summary>
        public Task<bool> SubscribeAsync() =>
            _teamApi.SubscribeToSceneAssetEvents(sceneId, asset =>
            {
                bool local;
                lock (_localChanges)
                {
                    local = _localChanges.TryGetValue(asset.asset_id, out int writes);
                    if (writes > 1)
                        _localChanges[asset.asset_id] = writes - 1;
                    else
                        _localChanges.Remove(asset.asset_id);
                }
                if (local)
                    return;
                onRemoteAssetChanged?.Invoke(this, asset);
                RemoteChangesDetected?.Invoke(this, EventArgs.Empty);
            });

        public void Dispose() => _teamApi.UnsubscribeToSceneAssetEvents(sceneId);
    }
}
