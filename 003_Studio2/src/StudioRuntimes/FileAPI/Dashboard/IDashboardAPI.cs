using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The selected team's projects and scenes.</summary>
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

        Task<RmpProject> CreateProject(string name, IProgress<float> progress = null);
        Task<RmpProject> CreateDefaultProject();
        Task RenameProject(RmpProject project, string name);
        Task DeleteProject(RmpProject project);
        Task<RmpScene> CreateScene(ProjectId projectId, string name, IProgress<float> progress = null);
        Task RenameScene(RmpScene scene, string name);
        Task DeleteScene(RmpScene scene);
        RmpProject GetProjectFromId(ProjectId projectId);
        bool TryGetProjectFromId(ProjectId projectId, out RmpProject project);
        bool TryGetFirstValidProject(out RmpProject project);
        string GetProjectNameFromId(ProjectId projectId);
        int GetProjectSceneCount(ProjectId projectId);
        RmpScene GetSceneFromId(SceneId sceneId);
        string GetSceneNameFromId(SceneId sceneId);
        List<RmpScene> GetAllScenes();
        bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset);
    }
}
