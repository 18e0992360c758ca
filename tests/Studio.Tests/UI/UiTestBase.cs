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
using Studio.Tests.Support;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.Mixpanel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Studio.Tests.UI
{
    /// <summary>The signed-in runtime and UI managers of DashboardTestBase (and the open scene of SceneTestBase), with the analytics manager the program starts
    /// (its events kept here).</summary>
    public abstract class UiTestBase : SceneTestBase, IMixpanelEventPublisher
    {
        protected readonly List<RmpMixpanelInput> Tracked = new List<RmpMixpanelInput>();
        public Task SendMixPanelEvent(RmpMixpanelInput input) { lock (Tracked) Tracked.Add(input); return Task.CompletedTask; }

        protected JObject LastTracked(string name) => JObject.Parse(Tracked.Last(e => e.event_name == name).event_properties);

        protected new Task Boot() => Around(base.Boot);

        protected new Task OpenScene() => Around(() => base.OpenScene());

        async Task Around(Func<Task> start)
        {
            StudioRuntimeUnity.mixPanelTrackingManager = new StudioMixPanelTrackingManager("test");
            StudioRuntimeUnity.mixpanelEventPublisher = this;
            // The test's thread is Unity's main thread; it changes across awaits, and a booted Studio may have left another one set.
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            await start();
            View.Create<UIScaler>();
        }

        GameObject _assets;

        /// <summary>A prefab holding the entry component, as an instancer's prefabSource.</summary>
        protected GameObject Template<T>(Action<T> wire = null) where T : Component
        {
            if (_assets == null) { _assets = new GameObject("assets"); _assets.SetActive(false); }
            var template = new GameObject("prefabSource", typeof(RectTransform));
            template.transform.SetParent(_assets.transform);
            var entry = template.AddComponent<T>();
            wire?.Invoke(entry);
            return template;
        }

        /// <summary>A part of a prefab or view: the component on a new child object.</summary>
        protected static T Child<T>(Component parent, Action<T> wire = null) where T : Component
        {
            var child = new GameObject(typeof(T).Name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            var component = child.AddComponent<T>();
            wire?.Invoke(component);
            return component;
        }

        protected static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>The platform's shortcut modifier (Ctrl, or Cmd on the Mac preset).</summary>
        protected static readonly Key Mod = OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta;

        public override void Dispose()
        {
            base.Dispose();
            UnityEngine.Object.DestroyImmediate(_assets);
            UIScaler.instance = null;
            foreach (var singleton in new[] { typeof(ErrorPopupPanel), typeof(StudioInfoContentManager), typeof(StudioIconManager) })
                singleton.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            StudioRuntimeUnity.mixPanelTrackingManager = null;
            GUIUtility.systemCopyBuffer = "";
            StudioRuntimeUnity.mixpanelEventPublisher = null;
            AsyncThread.ForceRunOnSameThreadForDebugging = false;
            typeof(AsyncThread).GetField("s_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1); // a test that made its thread the main one
        }
    }
}
