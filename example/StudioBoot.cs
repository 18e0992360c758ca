/*
 * Boots Studio in a fixed order. The constructor creates the backend and update server objects,
 * copies the shipped StreamingAssets and Resources into a run folder, writes a settings file
 * pointing at them, and redirects Application's paths there. Start then installs the
 * synchronisation context, registers the Studio scene and the sceneLoaded handler, and builds the
 * inactive boot object, wiring its private fields by reflection before activating it. When the
 * Studio scene loads, the handler builds the dependency injection object the same way. RunUntil
 * drives frames, and Dispose undoes the registrations and destroys what was made.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorvaTix;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine.EventSystems;
using Studio2.Scripts;
using Studio2.Scripts.DependencyInjection.Shared;
using Studio2.Scripts.Views.Splash;
using Stubs.AppSync;
using Stubs.UpdateServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// What Unity and the missing scenes would do for the start: starts the backend stand-in on loopback, gives the
    /// run its own StreamingAssets (the shipped files plus a settings.local.json choosing LocalHost and pointing it at
    /// the stand-in) and data folder, creates the boot object with its components and their serialized references,
    /// lists the Studio scene (holding the dependency injection environment) in the build settings, and runs frames.
    /// </summary>
    public sealed class StudioBoot : IDisposable
    {
        private const string STUDIO_SCENE = "Studio";

        public AppSyncStandIn Backend { get; }
        public UpdateServerStandIn UpdateServer { get; }
        public SplashScreen Splash { get; private set; }
        public StudioEnvironment Environment { get; private set; }
        private GameObject _bootObject;
        /// <summary>
        /// True only when Start itself added the Studio scene to the build list, so Dispose removes
        /// only an entry this instance added.
        /// </summary>
        private bool _addedStudioScene;

        private StudioBoot(string runFolder)
        {
            Backend = new AppSyncStandIn();
            UpdateServer = new UpdateServerStandIn();
            string streamingAssets = Path.Combine(runFolder, "StreamingAssets");
            // Copies every file under both folders, keeping its path relative to the program's
            // folder, so StreamingAssets/a/b.json lands at runFolder/StreamingAssets/a/b.json;
            // existing copies are overwritten, so each run starts from the shipped files. The
            // settings file written below needs runFolder/StreamingAssets to exist, and this loop
            // creates it only when the shipped StreamingAssets holds at least one file.
            foreach (string folder in new[] { "StreamingAssets", "Resources" })
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, folder), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(runFolder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            // Starts from the backend's own LocalHost endpoints and adds the environment choice
            // and the updater URL, so one file both selects LocalHost and points it and the
            // updater at these local servers.
            JObject localSettings = JObject.Parse(Backend.SettingsJson);
            localSettings["DebugSettings"] = new JObject { ["Environment"] = "LocalHost" };
            localSettings["StudioUpdater"] = new JObject { ["Url"] = UpdateServer.BaseUrl };
            File.WriteAllText(Path.Combine(streamingAssets, "settings.local.json"), localSettings.ToString());

            // Set in the constructor, before Start creates any component, so every component sees
            // the run folder's paths: persistent data under runFolder/data, and the data path
            // being the run folder itself.
            Application.streamingAssetsPath = streamingAssets;
            Application.persistentDataPath = Path.Combine(runFolder, "data");
            Application.dataPath = runFolder;
        }

        /// <summary>Creates the boot object; MainInitializer starts on the first frame.</summary>
        public static StudioBoot Start(string runFolder)
        {
            var boot = new StudioBoot(runFolder);
            // Installed before any component exists, so awaits started from component code capture
            // this context.
            UnitySynchronizationContext.Install();
            // Adding only when absent and remembering it lets a second boot in the same process
            // neither duplicate the entry nor have Dispose remove one it did not add.
            if (!SceneManager.ScenesInBuildSettings.Contains(STUDIO_SCENE))
            {
                SceneManager.ScenesInBuildSettings.Add(STUDIO_SCENE);
                boot._addedStudioScene = true;
            }
            // Subscribed before the boot object exists, so the handler is in place however early
            // the Studio scene loads.
            SceneManager.sceneLoaded += boot.SceneManager_sceneLoaded;

            var bootObject = new GameObject("MainInitializer");
            // Kept inactive while components are added and wired, so none of them runs Awake or
            // OnEnable with its serialized references still null; activation comes only after
            // every Wire call.
            bootObject.SetActive(false);
            var profiler = bootObject.AddComponent<JalvorixProfilerManager>();
            var sceneLoader = bootObject.AddComponent<LoadAllScenes>();
            var runtimeUnity = bootObject.AddComponent<StudioRuntimeUnity>();
            var updateManager = bootObject.AddComponent<StudioUpdateManager>();
            var profilerViewer = bootObject.AddComponent<JalvorixProfilerViewer>();
            var initializer = bootObject.AddComponent<MainInitializer>();
            var splashObject = new GameObject("SplashScreen");
            boot.Splash = splashObject.AddComponent<SplashScreen>();

            // Wire fills the private serialized fields that the scene would otherwise provide;
            // each name must match a field of the component or one of its base classes, or Wire
            // throws MissingFieldException.
            Wire(runtimeUnity, "_allScenesLoader", sceneLoader);
            Wire(profilerViewer, "jalvorixProfiler", profiler);
            Wire(initializer, "_sceneLoader", sceneLoader);
            Wire(initializer, "_runtimeUnity", runtimeUnity);
            Wire(initializer, "_updateManager", updateManager);
            Wire(initializer, "_profiler", profilerViewer);
            Wire(initializer, "_splashScreen", boot.Splash);
            bootObject.SetActive(true);
            boot._bootObject = bootObject;
            return boot;
        }

        /// <summary>The Studio scene's objects: the dependency injection manager and its environment.</summary>
        private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Other scenes are ignored; each load of the Studio scene builds a fresh dependency
            // injection object and replaces Environment.
            if (scene.name != STUDIO_SCENE) return;
            var environmentObject = new GameObject("DependencyInjection");
            // Same order as the boot object: every component is added and wired while inactive,
            // and the object is activated only at the end of this handler.
            environmentObject.SetActive(false);
            Environment = environmentObject.AddComponent<StudioEnvironment>();
            // The manager type is resolved by its full name from StudioEnvironment's assembly,
            // added like the others, and its environment field gets the StudioEnvironment created
            // just above.
            Type managerType = typeof(StudioEnvironment).Assembly.GetType("Studio2.Scripts.DependencyInjection.DependencyInjectionManager");
            Wire(environmentObject.AddComponent(managerType), "environment", Environment);
            // The scene's input, shortcuts (with the presets of both platforms) and info content assets.
            environmentObject.AddComponent<EventSystem>();
            var shortcuts = environmentObject.AddComponent<Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager>();
            Wire(shortcuts, "windowsShortcutsPreset", Asset<ShortcutsPresetScriptableObject>("WindowsShortcutsPreset.json"));
            Wire(shortcuts, "macOsShortcutsPreset", Asset<ShortcutsPresetScriptableObject>("MacOsShortcutsPreset.json"));
            Wire(environmentObject.AddComponent<StudioInfoContentManager>(), "_config", new StudioInfoContentManager.StudioInfoContentConfig
            {
                StudioReleasesInfo = Asset<StudioReleases>("StudioReleases.json"),
                OnboardingSections = Asset<OnboardingSections>("OnboardingSections.json"),
            });
            environmentObject.SetActive(true);
        }

        /// <summary>Runs frames (about 60 a second) until the condition holds or the time is up.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            // TimeSpan.MaxValue means no deadline; adding it to UtcNow would overflow DateTime, so
            // it maps straight to DateTime.MaxValue.
            DateTime end = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            // The condition is checked before each frame, so one already true returns true without
            // ticking; the deadline is checked only between frames.
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                PlayerLoop.Tick();
                // A 15 ms sleep after each tick gives at most about 66 frames a second, fewer when
                // a frame itself takes time.
                Thread.Sleep(15);
            }
            return true;
        }

        /// <summary>An asset the scene references, read from its data shipped beside the example (see example.csproj).</summary>
        private static T Asset<T>(string file) where T : ScriptableObject
        {
            // FromJsonOverwrite sets only the fields the JSON names, so any field the file lacks
            // keeps the value CreateInstance gave it.
            var asset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", file)), asset);
            return asset;
        }

        private static void Wire(object component, string field, object value)
        {
            FieldInfo info = null;
            // Walks up the base types because GetField with NonPublic does not return private
            // fields declared on a base class; the most derived match wins, and if no class in the
            // chain has the field, the exception names the component type and the field.
            for (Type type = component.GetType(); info == null && type != null; type = type.BaseType)
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            (info ?? throw new MissingFieldException(component.GetType().Name, field)).SetValue(component, value);
        }

        public void Dispose()
        {
            // Undoes Start's registrations: first the handler, then the build settings entry, only
            // if this boot added it.
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            if (_addedStudioScene) SceneManager.ScenesInBuildSettings.Remove(STUDIO_SCENE);
            // The splash or environment object is null when Start never finished or the Studio
            // scene never loaded; the null-conditionals and the null check skip those.
            foreach (GameObject made in new[] { _bootObject, Splash?.gameObject, Environment?.gameObject })
                if (made != null) UnityEngine.Object.Destroy(made);
            // One more frame after Destroy, because Unity destroys objects at the end of the frame
            // rather than at once; the servers are disposed only after that frame.
            PlayerLoop.Tick();
            Backend.Dispose();
            UpdateServer.Dispose();
        }
    }
}
