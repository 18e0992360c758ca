using System;
using System.Reflection;
using System.Threading.Tasks;
using Studio.Tests.Runtime;
using Studio.Tests.Support;
using Studio2.Scripts.DependencyInjection.Shared;
using Studio.Scripts.Jalvorix.UI;
using StudioRuntimes;
using UnityEngine;

namespace Studio.Tests.Dashboard
{
    /// <summary>A signed-in runtime behind StudioRuntimeUnity, the dependency-injection environment and the UI manager, as the
    /// dashboard scene holds them; views are built with the Unity scene helper.</summary>
    [Xunit.Collection("Unity")]
    public abstract class DashboardTestBase : RuntimeTestBase, IDisposable
    {
        protected sealed class Scene : UnityScene
        {
            public new T Create<T>(Action<T> wire = null) where T : Component => base.Create(wire);
            public static new void Set(object target, string field, object value) => UnityScene.Set(target, field, value);
        }

        protected readonly Scene View = new Scene();
        protected StudioRuntime Runtime;
        GameObject environment;

        protected async Task Boot()
        {
            (Runtime, _) = await SignedInRuntime();
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Runtime);
            typeof(Studio2.Scripts.DependencyInjection.DependencySolver).GetField("manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            environment = new GameObject("environment");
            environment.SetActive(false);
            var env = environment.AddComponent<StudioEnvironment>();
            var manager = environment.AddComponent(typeof(StudioEnvironment).Assembly.GetType("Studio2.Scripts.DependencyInjection.DependencyInjectionManager"));
            manager.GetType().GetField("environment").SetValue(manager, env);
            environment.SetActive(true);
            View.Create<StudioUIManager>(m => Scene.Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            View.Create<Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager>();
            View.Create<UICanvasRegister>();
            View.Create<UICanvasOrderController>();
        }

        public new void Dispose()
        {
            View.Dispose();
            UnityEngine.Object.DestroyImmediate(environment);
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            base.Dispose();
        }
    }
}
