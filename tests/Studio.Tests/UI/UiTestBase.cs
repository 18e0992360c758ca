using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using GarmeDor.models.inputs;
using Newtonsoft.Json.Linq;
using Studio.Tests.Dashboard;
using Studio.Tests.Managers;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.Mixpanel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Studio.Tests.UI
{
    /// <summary>The signed-in runtime and UI managers of DashboardTestBase, with the analytics manager the program starts
    /// (its events kept here) and the runtime's data folder as Studio's, holding the two log files.</summary>
    public abstract class UiTestBase : DashboardTestBase, IMixpanelEventPublisher
    {
        protected readonly List<RmpMixpanelInput> Tracked = new List<RmpMixpanelInput>();
        public Task SendMixPanelEvent(RmpMixpanelInput input) { lock (Tracked) Tracked.Add(input); return Task.CompletedTask; }

        protected JObject LastTracked(string name) => JObject.Parse(Tracked.Last(e => e.event_name == name).event_properties);

        static readonly PropertyInfo DataFolder = typeof(StudioRuntimeUnity).GetProperty("persistentDataPath");

        protected new async Task Boot()
        {
            DataFolder.SetValue(null, DataPath);
            Directory.CreateDirectory(StudioRuntimeUnity.ErrorLogFilePath);
            foreach (var log in StudioRuntimeUnity.StudioLogFiles)
                File.WriteAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, log + ".log"), log + " lines");
            StudioRuntimeUnity.mixPanelTrackingManager = new StudioMixPanelTrackingManager("test");
            StudioRuntimeUnity.mixpanelEventPublisher = this;
            await base.Boot();
            // The test's thread is Unity's main thread; it changes across awaits, and a booted Studio may have left another one set.
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            ShortcutsManager.instance.SetShortcutsPreset(ShippedAssetTests.Preset(OperatingSystem.IsWindows() ? "Windows" : "MacOs"));
        }

        GameObject _assets;

        /// <summary>A prefab holding the entry component, as an instancer's prefabSource.</summary>
        protected GameObject Template<T>() where T : Component
        {
            if (_assets == null) { _assets = new GameObject("assets"); _assets.SetActive(false); }
            var template = new GameObject("prefabSource", typeof(RectTransform));
            template.transform.SetParent(_assets.transform);
            template.AddComponent<T>();
            return template;
        }

        protected static void Press(Key key)
        {
            Keyboard.current[key].SetPressed(true);
            PlayerLoop.Tick();
            Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        public new void Dispose()
        {
            base.Dispose();
            UnityEngine.Object.DestroyImmediate(_assets);
            StudioRuntimeUnity.playerPrefs = null;
            foreach (var singleton in new[] { typeof(ErrorPopupPanel), typeof(StudioInfoContentManager) })
                singleton.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            StudioRuntimeUnity.mixPanelTrackingManager = null;
            GUIUtility.systemCopyBuffer = "";
            StudioRuntimeUnity.mixpanelEventPublisher = null;
            DataFolder.SetValue(null, null);
            AsyncThread.ForceRunOnSameThreadForDebugging = false;
        }
    }
}
