/*
 * Stands in for the scene manager with one scene object, created in the constructor and kept until
 * Dispose. Load and unload events fire only when a caller invokes the two Fire methods, and both
 * pass that same scene. The methods that return StudioScene throw NotSupportedException, so
 * callers can only reach the scene through the IStudioScene getter.
 */
using System;
using StudioRuntimes;
using StudioRuntimes.Managers;
using GarmeDor.models.ValueObjects;

namespace Assets.Studio2.Scripts.Managers.Dummy
{
    public class SceneManagerDummy : ISceneManager, IDisposable
    {
        private readonly StudioSceneDummy _sceneDummy;
        public event EventHandler<IStudioScene> onSceneLoaded;

        public event EventHandler<string> onSceneUnloaded;
        /// <summary>
        /// Fixed when the object is built and never read from the held scene. Unload events carry
        /// the scene's own id instead, so the two values need not match.
        /// </summary>
        public SceneId activeSceneId { get; } = SceneId.FromString("dummy_id");

        public SceneManagerDummy()
        {
            this._sceneDummy = new StudioSceneDummy();
        }
        public void FireOnSceneLoadedEventWithDummyScene()
        {
            onSceneLoaded?.Invoke(this, _sceneDummy);
        }

        public void FireOnSceneUnloadedEventWithDummyScene()
        {
            // The null-conditional passes a null string to handlers when the held scene has no id,
            // rather than throwing.
            onSceneUnloaded?.Invoke(this, this._sceneDummy.sceneId?.Value);
        }
        public void Dispose()
        {
            _sceneDummy.Dispose();
        }

        public IStudioScene GetActiveIStudioScene()
        {
            return this._sceneDummy;
        }

        public StudioScene GetActiveStudioScene()
        {
            throw new NotSupportedException("StudioScene not supported directly in Unity");
        }

        public StudioScene GetSceneFromId(SceneId sceneId)
        {
            throw new NotSupportedException();
        }
    }
}
