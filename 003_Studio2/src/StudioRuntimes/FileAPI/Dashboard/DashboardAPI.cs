using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using Serilog;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The selected team's projects and scenes over GarmeDor's TeamApi, kept current by its live events.</summary>
    public class DashboardAPI : IDashboardAPI
    {
        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;
        private TeamId _teamId;

        public event EventHandler onDashboardDataLoaded;
        public event EventHandler<RmpProject> onProjectAdded;
        public event EventHandler<RmpProject> onProjectUpdated;
        public event EventHandler<RmpProject> onProjectDeleted;
        public event EventHandler<RmpScene> onSceneAdded;
        public event EventHandler<RmpScene> onSceneUpdated;
        public event EventHandler<RmpScene> onSceneDeleted;

        public DashboardData dashboardData { get; } = new DashboardData();
        public EventList<StudioRuntimeTask> progressors { get; } = new EventList<StudioRuntimeTask>();

        public DashboardAPI(ILogger logger, TeamApi teamApi)
        {
            _logger = logger.ForContext<DashboardAPI>();
            _teamApi = teamApi;
        }

        /// <summary>Loads the team's projects with their scenes and listens to their changes.</summary>
        public async Task Load(TeamId teamId)
        {
            if (_teamId != null && _teamId != teamId)
            {
                _teamApi.UnsubscribeToProjectEvents(_teamId);
                _teamApi.UnsubscribeToSceneEvents(_teamId);
            }
            _teamId = teamId;

            List<RmpProjectWithScenesDTO> projects = await _teamApi.ListProjectsWithScenes(teamId) ?? new List<RmpProjectWithScenesDTO>();
            dashboardData.projects.Clear();
            dashboardData.scenes.Clear();
            foreach (RmpProjectWithScenesDTO dto in projects)
            {
                RmpProject project = RmpProject.FromDTO(dto);
                if (project.is_deleted)
                    continue;
                dashboardData.projects.Add(project);
                dashboardData.scenes.AddRange((dto.Scenes ?? new List<RmpScene>()).Where(s => !s.is_deleted));
            }

            await _teamApi.SubscribeToProjectEvents(teamId, OnProjectEvent);
            await _teamApi.SubscribeToSceneEvents(teamId, OnSceneEvent);
            onDashboardDataLoaded?.Invoke(this, EventArgs.Empty);
        }

        public async Task<RmpProject> CreateProject(string name, IProgress<float> progress = null)
        {
            RmpProject project = await _teamApi.CreateProject(new RmpCreateProject
            {
                team_id = _teamId, project_id = ProjectId.FromString(Guid.NewGuid().ToString()), name = name,
            }, true);
            AddOrUpdate(project);
            progress?.Report(1f);
            return project;
        }

        public Task<RmpProject> CreateDefaultProject() => CreateProject(RmpProject.DEFAULT_PROJECT_NAME);

        public async Task RenameProject(RmpProject project, string name)
        {
            AddOrUpdate(await _teamApi.UpdateProject(new RmpProjectInput { team_id = project.team_id, project_id = project.project_id, name = name }, true));
        }

        public async Task DeleteProject(RmpProject project)
        {
            await _teamApi.DeleteProject(new RmpProjectInput { team_id = project.team_id, project_id = project.project_id, is_deleted = true }, true);
            Remove(project);
        }

        public async Task<RmpScene> CreateScene(ProjectId projectId, string name, IProgress<float> progress = null)
        {
            RmpScene scene = await _teamApi.CreateScene(new RmpCreateScene
            {
                team_id = _teamId, project_id = projectId, scene_id = SceneId.FromString(Guid.NewGuid().ToString()), name = name,
            }, true);
            AddOrUpdate(scene);
            progress?.Report(1f);
            return scene;
        }

        public async Task RenameScene(RmpScene scene, string name)
        {
            AddOrUpdate(await _teamApi.UpdateScene(new RmpSceneInput { project_id = scene.project_id, scene_id = scene.scene_id, name = name }, true));
        }

        public async Task DeleteScene(RmpScene scene)
        {
            await _teamApi.DeleteScene(new RmpSceneInput { project_id = scene.project_id, scene_id = scene.scene_id, is_deleted = true }, true);
            Remove(scene);
        }

        public RmpProject GetProjectFromId(ProjectId projectId) => dashboardData.projects.FirstOrDefault(p => p.project_id == projectId);

        public bool TryGetProjectFromId(ProjectId projectId, out RmpProject project) => (project = GetProjectFromId(projectId)) != null;

        public bool TryGetFirstValidProject(out RmpProject project) =>
            (project = dashboardData.projects.FirstOrDefault(p => !p.is_deleted && p.IsUserModifiable())) != null;

        public string GetProjectNameFromId(ProjectId projectId) => GetProjectFromId(projectId)?.name;

        public int GetProjectSceneCount(ProjectId projectId) => dashboardData.scenes.Count(s => s.project_id == projectId);

        public RmpScene GetSceneFromId(SceneId sceneId) => dashboardData.scenes.FirstOrDefault(s => s.scene_id == sceneId);

        public string GetSceneNameFromId(SceneId sceneId) => GetSceneFromId(sceneId)?.name;

        public List<RmpScene> GetAllScenes() => dashboardData.scenes.ToList();

        /// <summary>Viewers modify nothing; creators only what they made; owners and admins anything.</summary>
        public bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset) =>
            user != null && user.canCreate && (user.isAdmin || asset == null || asset.created_by == user.userId);

        private void OnProjectEvent(RmpProject project)
        {
            if (project.is_deleted)
                Remove(project);
            else
                AddOrUpdate(project);
        }

        private void OnSceneEvent(RmpScene scene)
        {
            if (scene.is_deleted)
                Remove(scene);
            else
                AddOrUpdate(scene);
        }

        private void AddOrUpdate(RmpProject project)
        {
            if (project == null)
                return;
            int index = dashboardData.projects.FindIndex(p => p.project_id == project.project_id);
            if (index < 0)
            {
                dashboardData.projects.Add(project);
                onProjectAdded?.Invoke(this, project);
                return;
            }
            dashboardData.projects[index].name = project.name;
            dashboardData.projects[index].last_modified = project.last_modified;
            onProjectUpdated?.Invoke(this, dashboardData.projects[index]);
        }

        private void AddOrUpdate(RmpScene scene)
        {
            if (scene == null)
                return;
            int index = dashboardData.scenes.FindIndex(s => s.scene_id == scene.scene_id);
            if (index < 0)
            {
                dashboardData.scenes.Add(scene);
                onSceneAdded?.Invoke(this, scene);
                return;
            }
            dashboardData.scenes[index].name = scene.name;
            dashboardData.scenes[index].last_modified = scene.last_modified;
            onSceneUpdated?.Invoke(this, dashboardData.scenes[index]);
        }

        private void Remove(RmpProject project)
        {
            RmpProject known = GetProjectFromId(project.project_id);
            if (known == null)
                return;
            dashboardData.projects.Remove(known);
            foreach (RmpScene scene in dashboardData.scenes.Where(s => s.project_id == project.project_id).ToList())
                Remove(scene);
            onProjectDeleted?.Invoke(this, known);
        }

        private void Remove(RmpScene scene)
        {
            RmpScene known = GetSceneFromId(scene.scene_id);
            if (known != null && dashboardData.scenes.Remove(known))
                onSceneDeleted?.Invoke(this, known);
        }
    }
}
