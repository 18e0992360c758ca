using System;
using System.IO;
using Studio2.Scripts.UI.ColorManagement;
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
    /// dashboard scene holds them, with player prefs, log files and a colour theme of its own; views are built with the Unity scene helper.</summary>
    [Xunit.Collection("Unity")]
    public abstract class DashboardTestBase : RuntimeTestBase, IDisposable
    {
        protected sealed class Scene : UnityScene
        {
            public new T Create<T>(Action<T> wire = null) where T : Component => base.Create(wire);
            public static new void Set(object target, string field, object value) => UnityScene.Set(target, field, value);
            public static new void Click(Component target, int clickCount = 1) => UnityScene.Click(target, clickCount);
        }

        protected readonly Scene View = new Scene();
        protected StudioRuntime Runtime;
        GameObject environment;
        string persistentDataPath;
        static readonly PropertyInfo DataFolder = typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.persistentDataPath));
        Studio2.Scripts.Managers.StudioPlayerPrefs playerPrefs;

        protected async Task Boot()
        {
            (Runtime, _) = await SignedInRuntime();
            (persistentDataPath, playerPrefs) = (StudioRuntimeUnity.persistentDataPath, StudioRuntimeUnity.playerPrefs);
            DataFolder.SetValue(null, DataPath);
            StudioRuntimeUnity.playerPrefs = Studio2.Scripts.Managers.StudioPlayerPrefs.LoadFromFile(Logger);
            typeof(StudioRuntimeUnity).GetMethod("InitializeLogFileFolders", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (var log in StudioRuntimeUnity.StudioLogFiles)
                File.AppendAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, StudioRuntimeUnity.GetLogFileName(log)), "");
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Runtime);
            typeof(Studio2.Scripts.DependencyInjection.DependencySolver).GetField("manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            environment = new GameObject("environment");
            environment.SetActive(false);
            var env = environment.AddComponent<StudioEnvironment>();
            var manager = environment.AddComponent(typeof(StudioEnvironment).Assembly.GetType("Studio2.Scripts.DependencyInjection.DependencyInjectionManager"));
            manager.GetType().GetField("environment").SetValue(manager, env);
            environment.SetActive(true);
            var theme = new ColorTheme();
            Scene.Set(theme, "studioColors", new SerializedDictionary<StudioColorTags, Color> { [StudioColorTags.ColorNotFound] = Color.magenta });
            View.Create<StudioColorManager>(m => Scene.Set(m, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme }));
            View.Create<StudioIconManager>(m => Scene.Set(m, "_config", BlankArt(new StudioIconManager.StudioIconManagerConfig())));
            View.Create<StudioUIManager>(m => Scene.Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            View.Create<Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager>();
            View.Create<UICanvasRegister>();
            View.Create<UICanvasOrderController>();
        }

        /// <summary>The icon set as the scene's asset holds it, every icon a blank placeholder: each sprite, and each enum- or bool-keyed sprite table full.</summary>
        static T BlankArt<T>(T config)
        {
            foreach (var f in config.GetType().GetFields())
            {
                var t = f.FieldType;
                if (t == typeof(Sprite)) f.SetValue(config, new Sprite());
                else if (t.IsGenericType && t.GetGenericArguments() is [var key, var value] && value == typeof(Sprite) && (key.IsEnum || key == typeof(bool)))
                    foreach (var k in key.IsEnum ? Enum.GetValues(key) : new object[] { false, true })
                        ((System.Collections.IDictionary)f.GetValue(config))[k] = new Sprite();
                else if (t.IsClass && t.IsNested && f.GetValue(config) is object nested) BlankArt(nested);
            }
            return config;
        }

        public new void Dispose()
        {
            View.Dispose();
            UnityEngine.Object.DestroyImmediate(environment);
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            DataFolder.SetValue(null, persistentDataPath);
            StudioRuntimeUnity.playerPrefs = playerPrefs;
            base.Dispose();
        }
    }
}
