/*
 * Declares what callers use to read and change the dashboard: change events for projects and
 * scenes, the shared DashboardData, async create, rename and delete calls, and lookups by id.
 * DashboardAPI implements it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The selected team's projects and scenes, and the sample scenes.</summary>
    public interface IDashboardAPI
    {
        event EventHandler onDashboardDataLoaded;
        event EventHandler<RmpProject> onProjectAdded;
        event EventHandler<RmpProject> onProjectUpdated;
        event EventHandler<RmpProject> onProjectDeleted;
        event EventHandler<RmpScene> onSceneAdded;
        event EventHandler<RmpScene> onSceneUpdated;
        event EventHandler<RmpScene> onSceneDeleted;

        DashboardData dashboardData { get; }
        EventList<StudioRuntimeTask> progressors { get; }

        Task<RmpProject> CreateProject(TeamId teamId, string name, IProgress<float> progressor = null);
        Task<RmpProject> CreateDefaultProject(TeamId teamId, StudioUser user, IProgress<float> progressor = null);
        Task RenameProject(RmpProject project, string name);
        /// <summary>
        /// With notify false, the project is removed locally without raising delete events.
        /// </summary>
        Task DeleteProject(TeamId teamId, ProjectId projectId, bool notify);
        Task<RmpScene> CreateScene(TeamId teamId, ProjectId projectId, string name, IProgress<float> progressor = null);
        Task RenameScene(RmpScene scene, string name);
        Task DeleteScene(TeamId teamId, ProjectId projectId, SceneId sceneId, bool notify);
        /// <summary>
        /// With userModifiable true, projects the user may not change are skipped; no match gives
        /// null.
        /// </summary>
        RmpProject GetProjectFromId(ProjectId projectId, bool userModifiable = false);
        bool TryGetProjectFromId(ProjectId projectId, out RmpProject project, bool userModifiable = false);
        bool TryGetFirstValidProject(UserId userId, out RmpProject project);
        string GetProjectNameFromId(ProjectId projectId);
        /// <summary>
        /// hideUnpublishedScenes skips scenes without a server timestamp; a null authorFilter
        /// counts every author's scenes.
        /// </summary>
        int GetProjectSceneCount(ProjectId projectId, bool hideUnpublishedScenes = false, UserId authorFilter = null);
        /// <summary>
        /// A null projectId searches every project.
        /// </summary>
        RmpScene GetSceneFromId(ProjectId projectId, SceneId sceneId);
        string GetSceneNameFromId(ProjectId projectId, SceneId sceneId);
        List<RmpScene> GetAllScenes(bool hideUnpublishedScenes);
        /// <summary>
        /// A null user is never allowed; a null asset is allowed for any user who can create.
        /// </summary>
        bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset);
    }
}
