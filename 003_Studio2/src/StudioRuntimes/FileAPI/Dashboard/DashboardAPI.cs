/*
 * Keeps an in-memory copy of one team's projects and scenes in DashboardData and raises add,
 * update and delete events as it changes. Load fills the copy from TeamApi and then subscribes to
 * the team's live project and scene events. Those events, and the create, rename and delete
 * methods, all end in the AddOrUpdate and Remove helpers, which lock on dashboardData. Each change
 * method awaits the server call first and then applies the returned or already known object to the
 * local copy.
 */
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
        /// <summary>
        /// The team whose events are subscribed; it is null until the first Load.
        /// </summary>
        private TeamId _teamId;

        public event EventHandler onDashboardDataLoaded;
        public event EventHandler<RmpProject> onProjectAdded;
        public event EventHandler<RmpProject> onProjectUpdated;
        public event EventHandler<RmpProject> onProjectDeleted;
        public event EventHandler<RmpScene> onSceneAdded;
        public event EventHandler<RmpScene> onSceneUpdated;
        public event EventHandler<RmpScene> onSceneDeleted;

        /// <summary>
        /// Created once and never replaced, so this one object serves as the lock for every change
        /// to the lists.
        /// </summary>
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
            // Only a switch to a different team drops the previous team's subscriptions before the
            // new ones are made.
            if (_teamId != null && _teamId != teamId)
            {
                _teamApi.UnsubscribeToProjectEvents(_teamId);
                _teamApi.UnsubscribeToSceneEvents(_teamId);
            }
            _teamId = teamId;

            // A null answer counts as no projects, so the data is cleared rather than left as it
            // was.
            List<RmpProjectWithScenesDTO> projects = await _teamApi.ListProjectsWithScenes(teamId) ?? new List<RmpProjectWithScenesDTO>();
            // Clearing and refilling happen under one lock, so no other locked change sees a
            // half-built list.
            lock (dashboardData)
            {
                dashboardData.Clear();
                foreach (RmpProjectWithScenesDTO dto in projects)
                {
                    RmpProject project = RmpProject.FromDTO(dto);
                    // Deleted projects and scenes are left out. Each kept project gets an empty
                    // scene list first, so it has an entry even with no scenes.
                    if (project.is_deleted)
                        continue;
                    dashboardData.projects.Add(project);
                    dashboardData.projectScenes[project.project_id] = new EventList<RmpScene>();
                    foreach (RmpScene scene in (dto.Scenes ?? new List<RmpScene>()).Where(s => !s.is_deleted))
                        dashboardData.AddScene(scene);
                }
            }
            // Sample scenes are refreshed outside the lock, and a null answer leaves the list
            // empty.
            dashboardData.sampleScenes.Clear();
            dashboardData.sampleScenes.AddRange(await _teamApi.ListSampleScenes() ?? new List<RmpScene>());

            // Subscriptions start after the initial fill, and onDashboardDataLoaded fires only
            // after both subscriptions are awaited.
            await _teamApi.SubscribeToProjectEvents(teamId, OnProjectEvent);
            await _teamApi.SubscribeToSceneEvents(teamId, OnSceneEvent);
            onDashboardDataLoaded?.Invoke(this, EventArgs.Empty);
        }

        public async Task<RmpProject> CreateProject(TeamId teamId, string name, IProgress<float> progressor = null)
        {
            // The project id is made here on the client from a new GUID.
            RmpProject project = await _teamApi.CreateProject(new RmpCreateProject
            {
                team_id = teamId, project_id = ProjectId.FromString(Guid.NewGuid().ToString()), name = name,
            }, true);
            // If a live event already added this project, AddOrUpdate updates it instead of adding
            // it twice.
            AddOrUpdate(project);
            // TryAdd keeps an existing scene list, for example one created when a scene of this
            // project arrived first.
            dashboardData.projectScenes.TryAdd(project.project_id, new EventList<RmpScene>());
            // Progress goes straight to 1 once the server has answered; no steps are reported in
            // between.
            progressor?.Report(1f);
            return project;
        }

        /// <summary>The user's own first project, named after them.</summary>
        public Task<RmpProject> CreateDefaultProject(TeamId teamId, StudioUser user, IProgress<float> progressor = null) =>
            CreateProject(teamId, string.IsNullOrEmpty(user?.displayName) ? RmpProject.DEFAULT_PROJECT_NAME : string.Format(RmpProject.DEFAULT_USER_PROJECT_NAME, user.displayName), progressor);

        public async Task RenameProject(RmpProject project, string name)
        {
            // Only name and last_modified from the answer are copied onto the stored project (see
            // AddOrUpdate).
            AddOrUpdate(await _teamApi.UpdateProject(new RmpProjectInput { team_id = project.team_id, project_id = project.project_id, name = name }, true));
        }

        /// <summary>Deletes the project with its scenes; notify raises the deleted events.</summary>
        public async Task DeleteProject(TeamId teamId, ProjectId projectId, bool notify)
        {
            // The server call sets the deleted flag. The local copy is removed only after the call
            // returns, and not at all if it throws.
            await _teamApi.DeleteProject(new RmpProjectInput { team_id = teamId, project_id = projectId, is_deleted = true }, true);
            // If the live deleted event arrived first, the project is already gone and nothing
            // further happens.
            RmpProject known = GetProjectFromId(projectId);
            if (known != null)
                Remove(known, notify);
        }

        public async Task<RmpScene> CreateScene(TeamId teamId, ProjectId projectId, string name, IProgress<float> progressor = null)
        {
            RmpScene scene = await _teamApi.CreateScene(new RmpCreateScene
            {
                team_id = teamId, project_id = projectId, scene_id = SceneId.FromString(Guid.NewGuid().ToString()), name = name,
            }, true);
            // AddScene makes a scene list for the scene's project even if that project is not in
            // projects.
            AddOrUpdate(scene);
            progressor?.Report(1f);
            return scene;
        }

        public async Task RenameScene(RmpScene scene, string name)
        {
            AddOrUpdate(await _teamApi.UpdateScene(new RmpSceneInput { project_id = scene.project_id, scene_id = scene.scene_id, name = name }, true));
        }

        public async Task DeleteScene(TeamId teamId, ProjectId projectId, SceneId sceneId, bool notify)
        {
            await _teamApi.DeleteScene(new RmpSceneInput { project_id = projectId, scene_id = sceneId, is_deleted = true }, true);
            // As with projects, a scene already removed by its live event is skipped.
            RmpScene known = GetSceneFromId(sceneId);
            if (known != null)
                Remove(known, notify);
        }

        /// <summary>With userModifiable, only a project the user may change (not the sample scenes project).</summary>
        public RmpProject GetProjectFromId(ProjectId projectId, bool userModifiable = false) =>
            dashboardData.projects.FirstOrDefault(p => p.project_id == projectId && (!userModifiable || p.IsUserModifiable()));

        /// <summary>
        /// project is assigned inside the expression, so it is null whenever false is returned.
        /// </summary>
        public bool TryGetProjectFromId(ProjectId projectId, out RmpProject project, bool userModifiable = false) =>
            (project = GetProjectFromId(projectId, userModifiable)) != null;

        /// <summary>The user's own first modifiable project, else the team's first modifiable one.</summary>
        public bool TryGetFirstValidProject(UserId userId, out RmpProject project)
        {
            // With no modifiable project, both lookups below give null and false is returned.
            List<RmpProject> modifiable = dashboardData.projects.Where(p => !p.is_deleted && p.IsUserModifiable()).ToList();
            project = modifiable.FirstOrDefault(p => p.created_by == userId) ?? modifiable.FirstOrDefault();
            return project != null;
        }

        public string GetProjectNameFromId(ProjectId projectId) => GetProjectFromId(projectId)?.name;

        /// <summary>An unpublished scene is one the server has not stamped yet (made offline, still to sync).</summary>
        private static bool IsPublished(RmpScene scene) => scene.last_modified > 0;

        /// <summary>
        /// Example: three scenes in the project, one with last_modified 0, and
        /// hideUnpublishedScenes true gives 2. A null authorFilter counts every author.
        /// </summary>
        public int GetProjectSceneCount(ProjectId projectId, bool hideUnpublishedScenes = false, UserId authorFilter = null) =>
            dashboardData.scenes.Count(s => s.project_id == projectId && (!hideUnpublishedScenes || IsPublished(s)) && (authorFilter == null || s.created_by == authorFilter));

        /// <summary>
        /// Matches by scene id across all projects; used where the project is not known.
        /// </summary>
        private RmpScene GetSceneFromId(SceneId sceneId) => dashboardData.scenes.FirstOrDefault(s => s.scene_id == sceneId);

        /// <summary>
        /// A null projectId matches the scene in any project.
        /// </summary>
        public RmpScene GetSceneFromId(ProjectId projectId, SceneId sceneId) =>
            dashboardData.scenes.FirstOrDefault(s => s.scene_id == sceneId && (projectId == null || s.project_id == projectId));

        public string GetSceneNameFromId(ProjectId projectId, SceneId sceneId) => GetSceneFromId(projectId, sceneId)?.name;

        /// <summary>
        /// ToList returns a new list, so callers can change it without touching dashboardData.
        /// </summary>
        public List<RmpScene> GetAllScenes(bool hideUnpublishedScenes) => dashboardData.scenes.Where(s => !hideUnpublishedScenes || IsPublished(s)).ToList();

        /// <summary>Viewers modify nothing; creators only what they made; owners and admins anything.</summary>
        public bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset) =>
            user != null && user.canCreate && (user.isAdmin || asset == null || asset.created_by == user.userId);

        /// <summary>
        /// Live project events: a deleted flag removes the project and notifies, and anything else
        /// is merged.
        /// </summary>
        private void OnProjectEvent(RmpProject project)
        {
            if (project.is_deleted)
                Remove(project, true);
            else
                AddOrUpdate(project);
        }

        private void OnSceneEvent(RmpScene scene)
        {
            if (scene.is_deleted)
                Remove(scene, true);
            else
                AddOrUpdate(scene);
        }

        // Live events come on the realtime thread while the user's own create, rename or delete changes the same lists: one at a time.
        private void AddOrUpdate(RmpProject project)
        {
            lock (dashboardData)
            {
                // A null answer from the server changes nothing and raises no event.
                if (project == null)
                    return;
                int index = dashboardData.projects.FindIndex(p => p.project_id == project.project_id);
                if (index < 0)
                {
                    dashboardData.projects.Add(project);
                    // Events are raised while the lock is held, on the thread that made the
                    // change.
                    onProjectAdded?.Invoke(this, project);
                    return;
                }
                // Only name and last_modified are copied into the existing object, so the instance
                // held in the list and by listeners stays the same. Other changed fields are not
                // taken over.
                dashboardData.projects[index].name = project.name;
                dashboardData.projects[index].last_modified = project.last_modified;
                onProjectUpdated?.Invoke(this, dashboardData.projects[index]);
            }
        }

        private void AddOrUpdate(RmpScene scene)
        {
            lock (dashboardData)
            {
                if (scene == null)
                    return;
                // Scenes are matched by scene_id only, whatever their project.
                int index = dashboardData.scenes.FindIndex(s => s.scene_id == scene.scene_id);
                if (index < 0)
                {
                    dashboardData.AddScene(scene);
                    onSceneAdded?.Invoke(this, scene);
                    return;
                }
                dashboardData.scenes[index].name = scene.name;
                dashboardData.scenes[index].last_modified = scene.last_modified;
                onSceneUpdated?.Invoke(this, dashboardData.scenes[index]);
            }
        }

        private void Remove(RmpProject project, bool notify)
        {
            lock (dashboardData)
            {
                // Looks up the stored instance by id, since the incoming object may be a different
                // instance from the one in the list.
                RmpProject known = GetProjectFromId(project.project_id);
                if (known == null)
                    return;
                // Scenes go first, each with its own delete event. ToList copies the matches so
                // removal does not alter the sequence being enumerated, and the nested lock is
                // re-entered by the same thread.
                foreach (RmpScene scene in dashboardData.scenes.Where(s => s.project_id == project.project_id).ToList())
                    Remove(scene, notify);
                dashboardData.projects.Remove(known);
                // Drops the project's per-project scene list as well.
                dashboardData.projectScenes.Remove(known.project_id);
                if (notify)
                    onProjectDeleted?.Invoke(this, known);
            }
        }

        private void Remove(RmpScene scene, bool notify)
        {
            lock (dashboardData)
            {
                RmpScene known = GetSceneFromId(scene.scene_id);
                // RemoveScene's result gates the event, so a scene that is already gone raises
                // nothing.
                if (known != null && dashboardData.RemoveScene(known) && notify)
                    onSceneDeleted?.Invoke(this, known);
            }
        }
    }
}
