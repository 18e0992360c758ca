using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Syncing;

namespace StudioRuntimes.Managers
{
    /// <summary>Opens and closes scenes. A scene's world is kept in a local file (it opens offline as it was left) and
    /// in the team's file store; its elements and folders are assets of the team API.</summary>
    public class SceneManager : ISceneManager, IDisposable
    {
        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;
        private readonly IDashboardAPI _dashboardAPI;
        private readonly SceneSyncing _sceneSyncing;
        private readonly string _scenesFolder;
        private readonly Dictionary<SceneId, StudioScene> _scenes = new Dictionary<SceneId, StudioScene>();

        public event EventHandler<IStudioScene> onSceneLoaded;
        public event EventHandler<string> onSceneUnloaded;

        public SceneId activeSceneId { get; private set; }

        public SceneManager(ILogger logger, TeamApi teamApi, IDashboardAPI dashboardAPI, SceneSyncing sceneSyncing, string dataPath)
        {
            _logger = logger.ForContext<SceneManager>();
            _teamApi = teamApi;
            _dashboardAPI = dashboardAPI;
            _sceneSyncing = sceneSyncing;
            _scenesFolder = Path.Combine(dataPath, "scenes");
        }

        public string GetLocalScenePath(SceneId sceneId) => Path.Combine(_scenesFolder, sceneId.Value + ".entities");

        public bool IsSceneAvailableOffline(SceneId sceneId) => File.Exists(GetLocalScenePath(sceneId));

        /// <summary>Opens the scene (or makes it active when it is open): its world from the local file, else from the
        /// file store, else a new one; its assets from the team API.</summary>
        public async Task<IStudioScene> OpenScene(TeamId teamId, ProjectId projectId, SceneId sceneId, IProgress<float> progress, bool sync, bool isNew)
        {
            if (_scenes.TryGetValue(sceneId, out StudioScene open))
            {
                SetActive(open);
                return open;
            }

            RmpScene rmpScene = _dashboardAPI.GetSceneFromId(projectId, sceneId) ?? new RmpScene { scene_id = sceneId };
            rmpScene.team_id ??= teamId;
            rmpScene.project_id ??= projectId;
            progress?.Report(0.1f);

            string localPath = GetLocalScenePath(sceneId);
            World world = null;
            if (File.Exists(localPath))
                world = WorldSerializer.LoadFromFileWorld(localPath);
            else if (!isNew)
                world = await _sceneSyncing.Download(teamId, projectId, sceneId);
            world ??= new World(rmpScene.name);
            progress?.Report(0.5f);

            var scene = new StudioScene(_logger, _teamApi, rmpScene, world, localPath);
            if (!isNew)
                scene.SetAssets(await _teamApi.ListAssets(projectId, sceneId) ?? new List<RmpAsset>());
            if (sync)
                await scene.sceneAPI.SubscribeAsync();
            scene.SaveLocally();
            progress?.Report(1f);

            _scenes[sceneId] = scene;
            SetActive(scene);
            return scene;
        }

        /// <summary>Closes the scene: saves it locally and to the file store, then lets it go; when it was the active
        /// scene, another open one becomes active.</summary>
        public void UnloadScene(SceneId sceneId)
        {
            if (!_scenes.TryGetValue(sceneId, out StudioScene scene))
                return;
            onSceneUnloaded?.Invoke(this, sceneId.Value);
            _scenes.Remove(sceneId);
            _sceneSyncing.Upload(scene.teamId, scene.projectId, scene.sceneId, scene.world).FireAndForgetExecute();
            scene.Dispose();
            if (activeSceneId != sceneId)
                return;
            activeSceneId = null;
            if (_scenes.Values.FirstOrDefault() is StudioScene next)
                SetActive(next); // the scene still open is shown
        }

        public IStudioScene GetActiveIStudioScene() => GetActiveStudioScene();

        public StudioScene GetActiveStudioScene() => activeSceneId != null && _scenes.TryGetValue(activeSceneId, out StudioScene scene) ? scene : null;

        public StudioScene GetSceneFromId(SceneId sceneId) => sceneId != null && _scenes.TryGetValue(sceneId, out StudioScene scene) ? scene : null;

        public IEnumerable<StudioScene> openScenes => _scenes.Values;

        private void SetActive(StudioScene scene)
        {
            activeSceneId = scene.sceneId;
            onSceneLoaded?.Invoke(this, scene);
        }

        public void Dispose()
        {
            activeSceneId = null; // none is shown in turn while all close
            foreach (SceneId sceneId in _scenes.Keys.ToList())
                UnloadScene(sceneId);
        }
    }
}
