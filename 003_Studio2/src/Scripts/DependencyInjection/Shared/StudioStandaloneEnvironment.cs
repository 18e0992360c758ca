using Assets.Studio2.Scripts.Managers.Dummy;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.DependencyInjection.Shared
{
    /// <summary>
    /// The environment of a Unity scene played on its own, without the runtime: it injects a dummy scene manager and
    /// analytics, and loads the dummy scene on request.
    /// </summary>
    public class StudioStandaloneEnvironment : StudioEnvironmentBase
    {
        private SceneManagerDummy _sceneManagerDummy;

        private void Awake()
        {
            StudioRuntimeUnity.isStandaloneUnityScene = true;
            _sceneManagerDummy = new SceneManagerDummy();
            sceneManager = _sceneManagerDummy;
            mixPanelTrackingManager = new StudioMixPanelTrackingManagerDummy();
        }

        public void FireOnSceneLoaded()
        {
            _sceneManagerDummy.FireOnSceneLoadedEventWithDummyScene();
        }

        private void OnDestroy()
        {
            _sceneManagerDummy?.Dispose();
        }
    }
}
