/*
 * Builds a scene environment whose injection target is a field declared on its base class, then
 * attaches the injection manager and points it at that environment. It checks that an injectable
 * value resolves its key to that field, while a key with no target gives null.
 */
using Studio.Tests.Support;
using Studio2.Scripts.DependencyInjection;
using Xunit;

namespace Studio.Tests.Managers
{
    public class DependencyInjectionTests : UnityScene
    {
        /// <summary>Shaped as the Studio scene's environment: its targets are declared in a base class.</summary>
        public class SceneEnvironmentBase : DependencyEnvironment
        {
            [StudioDependencyTarget(Key = StudioInjectionKey.VAR_FIRMWARE_FOLDER_PATH)]
            public string firmwareFolder;
        }

        public class SceneEnvironment : SceneEnvironmentBase { }

        [Fact]
        public void AnInjectableValueReadsWhatTheSceneEnvironmentProvides()
        {
            var environment = Create<SceneEnvironment>(e => e.firmwareFolder = "/firmware");
            // The manager type is looked up by its full name in the assembly that holds
            // DependencyEnvironment, and is then added as a component.
            var manager = environment.gameObject.AddComponent(typeof(DependencyEnvironment).Assembly
                .GetType("Studio2.Scripts.DependencyInjection.DependencyInjectionManager"));
            Set(manager, "environment", environment);

            Assert.Equal("/firmware", new StudioInjectableValue<string>(StudioInjectionKey.VAR_FIRMWARE_FOLDER_PATH).Value);
            Assert.Null(new StudioInjectableValue<string>(StudioInjectionKey.VAR_MAIN_WORLD).Value);
        }
    }
}
