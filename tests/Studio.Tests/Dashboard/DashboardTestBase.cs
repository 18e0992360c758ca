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
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio.Tests.Dashboard
{
    /// <summary>A signed-in runtime behind StudioRuntimeUnity, the dependency-injection environment and the UI manager, as the
    /// dashboard scene holds them, with player prefs, log files and a colour theme of its own; views are built with the Unity scene helper.</summary>
    [Xunit.Collection("Unity")]
    public abstract class DashboardTestBase : RuntimeTestBase, IDisposable
    {
        /// <summary>
        /// This gives the tests UnityScene's helpers under the names they use.
        /// </summary>
        protected sealed class Scene : UnityScene
        {
            public new T Create<T>(Action<T> wire = null) where T : Component => base.Create(wire);
            public new T Prefab<T>(Action<T> wire = null) where T : Component => base.Prefab(wire);
            public static new void Set(object target, string field, object value) => UnityScene.Set(target, field, value);
            public static new void Click(Component target, int clickCount = 1) => UnityScene.Click(target, clickCount);
            public static T Get<T>(object target, string field)
            {
                // DeclaredOnly with the walk up through base types finds private fields declared
                // on a base class, which GetField on the derived type alone would miss.
                for (var t = target.GetType(); t != null; t = t.BaseType)
                    if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                        return (T)f.GetValue(target);
                throw new MissingFieldException(target.GetType().Name, field);
            }
        }

        protected readonly Scene View = new Scene();
        protected StudioRuntime Runtime;
        protected string Email;
        /// <summary>
        /// Each test instance gets its own search index name.
        /// </summary>
        protected readonly string LibraryIndex = "library_" + Guid.NewGuid().ToString("N");
        GameObject environment;
        string persistentDataPath;
        static readonly PropertyInfo DataFolder = typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.persistentDataPath));
        Studio2.Scripts.Managers.StudioPlayerPrefs playerPrefs;

        /// <param name="motionLibrary">Whether the runtime's motion library is started, as the start does (it then loads the library's index on team changes).</param>
        protected Task Boot() => Boot(false);
        protected async Task Boot(bool motionLibrary)
        {
            (Runtime, Email) = await SignedInRuntime();
            (persistentDataPath, playerPrefs) = (StudioRuntimeUnity.persistentDataPath, StudioRuntimeUnity.playerPrefs);
            // The data folder is set before player prefs are loaded, so the prefs are read from
            // and saved to this test's folder.
            DataFolder.SetValue(null, DataPath);
            StudioRuntimeUnity.playerPrefs = Studio2.Scripts.Managers.StudioPlayerPrefs.LoadFromFile(Logger);
            // An existing tracking manager is kept. Dispose then sets it to null either way.
            StudioRuntimeUnity.mixPanelTrackingManager ??= new Assets.Studio2.Scripts.Managers.Dummy.StudioMixPanelTrackingManagerDummy();
            typeof(StudioRuntimeUnity).GetMethod("InitializeLogFileFolders", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (var log in StudioRuntimeUnity.StudioLogFiles)
                File.AppendAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, StudioRuntimeUnity.GetLogFileName(log)), "");
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Runtime);
            StudioRuntimeUnity.syncFrameworkManager = Runtime.syncFrameworkManager;
            if (motionLibrary)
            {
                // The search index of this test's own (other tests fill the stand-in's "motion_library" at the same time); the manager keeps the name it is made with.
                Jalvorix.Configuration.SettingsManager.AddJson($"{{\"MotionLibrary\":{{\"SearchIndex\":\"{LibraryIndex}\"}}}}");
                Runtime.InitializeMotionLibrary(Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost);
                // The shared name is set back once the manager holds this test's name.
                Jalvorix.Configuration.SettingsManager.AddJson("{\"MotionLibrary\":{\"SearchIndex\":\"motion_library\"}}");
            }
            Studio2.Scripts.Views.LibraryView.MotionLibraryImageDownloadManager.SetAssetDownloader(StudioRuntimeUnity.libraryAssetDownloader);
            // The dependency solver's static manager from an earlier test is cleared, so this
            // environment's manager is used.
            typeof(Studio2.Scripts.DependencyInjection.DependencySolver).GetField("manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            environment = new GameObject("environment");
            // Components added to an inactive object get no Awake until it is activated. Keeping
            // it inactive lets the manager's environment field be set before either starts.
            environment.SetActive(false);
            var env = environment.AddComponent<StudioEnvironment>();
            var manager = environment.AddComponent(typeof(StudioEnvironment).Assembly.GetType("Studio2.Scripts.DependencyInjection.DependencyInjectionManager"));
            manager.GetType().GetField("environment").SetValue(manager, env);
            environment.SetActive(true);
            StudioUIManager.Initialize(StudioRuntimeUnity.sceneAssetDownloader, StudioRuntimeUnity.s_InfoManager);
            Studio2.Scripts.FilteredEventLists.FilteredEventListRuleManager.SetDashboardAPI(Runtime.dashboardAPI);
            var theme = new ColorTheme();
            // The theme holds only the not-found colour.
            Scene.Set(theme, "studioColors", new SerializedDictionary<StudioColorTags, Color> { [StudioColorTags.ColorNotFound] = Color.magenta });
            View.Create<StudioColorManager>(m => Scene.Set(m, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme }));
            View.Create<StudioIconManager>(m => Scene.Set(m, "_config", BlankArt(new StudioIconManager.StudioIconManagerConfig())));
            // The scroll test builds pointer events on EventSystem.current.
            View.Create<UnityEngine.EventSystems.EventSystem>();
            View.Create<StudioUIManager>(m => Scene.Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            View.Create<Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager>(m =>
            {
                Scene.Set(m, "windowsShortcutsPreset", Studio.Tests.Managers.ShippedAssetTests.Preset("Windows"));
                Scene.Set(m, "macOsShortcutsPreset", Studio.Tests.Managers.ShippedAssetTests.Preset("MacOs"));
            });
            View.Create<UiShortcutsContextManager>();
            View.Create<UICanvasRegister>();
            View.Create<UICanvasOrderController>();
        }

        StudioCanvas canvas;
        /// <summary>A panel placed on a Studio canvas, as floating panels are, so it can be brought to the front.</summary>
        protected T OnCanvas<T>(Action<T> wire = null) where T : Component => View.Create<T>(p =>
        {
            // The scaler is made once, just before the first canvas.
            if (canvas == null) View.Create<UIScaler>();
            // Every panel placed by this test shares one canvas.
            p.transform.SetParent((canvas ??= View.Create<StudioCanvas>()).transform, false);
            wire?.Invoke(p);
        });

        /// <summary>Signs the user in again, as the views built after the first sign-in would have seen it, and waits for the dashboard data.</summary>
        protected async Task SignInAgain()
        {
            var loaded = new TaskCompletionSource<bool>();
            EventHandler done = (_, _) => loaded.TrySetResult(true);
            // The handler is subscribed before signing in, so the load cannot finish unseen.
            Runtime.dashboardAPI.onDashboardDataLoaded += done;
            Xunit.Assert.True(await Runtime.loginAPI.SignIn(Email, PASSWORD));
            await Within(loaded);
            // The handler is removed so it does not stay on the runtime's API after this wait.
            Runtime.dashboardAPI.onDashboardDataLoaded -= done;
            PlayerLoop.Tick();
        }

        /// <summary>Runs frames until the condition holds (async handlers of the views finish in between).</summary>
        protected static async Task Until(Func<bool> condition)
        {
            // The condition is checked before each frame. Frames run 10 ms apart, and after 5
            // seconds the wait throws TimeoutException.
            for (var sw = System.Diagnostics.Stopwatch.StartNew(); !condition(); await Task.Delay(10))
            {
                PlayerLoop.Tick();
                if (sw.Elapsed > TimeSpan.FromSeconds(5)) throw new TimeoutException();
            }
        }

        /// <summary>Runs frames until the value is there, and gives it.</summary>
        protected static async Task<T> Until<T>(Func<T> value)
        {
            T found = default;
            // A value equal to its type's default counts as not found. An int result of 0 or a
            // null reference keeps the wait going until the timeout.
            await Until(() => !Equals(found = value(), default(T)));
            return found;
        }

        /// <summary>Waits for StudioRuntimeUnity.OpenScene to end: the scene active and its last step (the rating panel's action count) done.</summary>
        int scenesOpened;
        protected async Task SceneOpened(global::GarmeDor.models.RmpScene scene)
        {
            var rating = StudioRuntimeUnity.playerPrefs.studioRatingOptions;
            await Until(() => Scene.Get<int>(rating, "_trackedActionsPerformed") > scenesOpened);
            scenesOpened++;
            await Task.Delay(50);
            Xunit.Assert.Equal(scene.scene_id, Runtime.sceneManager.GetActiveIStudioScene()?.sceneId);
        }

        /// <summary>The keys pressed down one after the other, then let go, a frame each.</summary>
        protected static void Press(params UnityEngine.InputSystem.Key[] keys)
        {
            // Keys go down in the order given, a frame each, so modifiers are held before the last
            // key. All are then released, with one frame after.
            foreach (var key in keys) { UnityEngine.InputSystem.Keyboard.current[key].SetPressed(true); PlayerLoop.Tick(); }
            foreach (var key in keys) UnityEngine.InputSystem.Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        /// <summary>A dashboard panel as its scene holds it: a grid and a list instancer of the tile prefab, each in its scroll rect's content.</summary>
        protected P EntriesPanel<P, I>(Component tile, out UnityEngine.UI.ScrollRect gridScroll) where P : Component where I : Component
        {
            // A 100x100 viewport over 1000-high content, so the scroll rect can scroll.
            UnityEngine.UI.ScrollRect Scroll() => View.Create<UnityEngine.UI.ScrollRect>(s =>
            {
                ((RectTransform)s.transform).sizeDelta = new Vector2(100, 100);
                s.content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
                s.content.SetParent(s.transform, false);
                s.content.sizeDelta = new Vector2(100, 1000);
            });
            I Instancer(UnityEngine.UI.ScrollRect s) => View.Create<I>(i => { Scene.Set(i, "prefabSource", tile.gameObject); Scene.Set(i, "container", s.content); });
            var (grid, list) = (Scroll(), Scroll());
            gridScroll = grid;
            return View.Create<P>(p =>
            {
                // Panels with a sorting controller need a dropdown field on it.
                if (Scene.Get<object>(p, "SortingController") is Component sorting)
                    Scene.Set(sorting, "_sortingTypeDropdown", sorting.gameObject.AddComponent<Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown.GenericDropdownField>());
                Scene.Set(p, "Instancers", new SerializedDictionary<ViewLayoutType, I> { [ViewLayoutType.Grid] = Instancer(grid), [ViewLayoutType.List] = Instancer(list) });
                Scene.Set(p, "ScrollRects", new SerializedDictionary<ViewLayoutType, UnityEngine.UI.ScrollRect> { [ViewLayoutType.Grid] = grid, [ViewLayoutType.List] = list });
            });
        }

        /// <summary>The icon set as the scene's asset holds it, every icon a blank placeholder: each sprite, and each enum- or bool-keyed sprite table full.</summary>
        static T BlankArt<T>(T config)
        {
            // Only public fields are filled.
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

        public override void Dispose()
        {
            View.Dispose();
            // Unity objects are destroyed before the statics they use are reset.
            UnityEngine.Object.DestroyImmediate(environment);
            typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            DataFolder.SetValue(null, persistentDataPath);
            StudioRuntimeUnity.playerPrefs = playerPrefs;
            StudioRuntimeUnity.mixPanelTrackingManager = null;
            StudioRuntimeUnity.syncFrameworkManager = null;
            Studio2.Scripts.Views.LibraryView.MotionLibraryImageDownloadManager.Dispose();
            // The scaler exists only if a panel was placed on a canvas.
            if (canvas != null) UIScaler.instance = null;
            // Initializing with nulls clears the UI manager's downloader and info manager for the
            // next test.
            StudioUIManager.Initialize(null, null);
            base.Dispose();
        }
    }
}
