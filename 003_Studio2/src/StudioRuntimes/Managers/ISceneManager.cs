using System;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Managers
{
    /// <summary>The scenes open in this run and which one is active.</summary>
    public interface ISceneManager
    {
        event EventHandler<IStudioScene> onSceneLoaded;
        event EventHandler<string> onSceneUnloaded;
        SceneId activeSceneId { get; }
        IStudioScene GetActiveIStudioScene();
        StudioScene GetActiveStudioScene();
        StudioScene GetSceneFromId(SceneId sceneId);
    }
}
