/*
 * Example component that exercises the shared ShortcutsManager. When the scene starts, it
 * subscribes seven action names to callbacks that only write a debug log line. Two inspector
 * buttons each hand a context type to the manager's SetShortcutContext. The log texts name the
 * context each shortcut is expected to belong to, but this component itself does not check
 * contexts.
 */
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using Entities.Abstractions.Helper;
using Studio2.CustomInspector;
using Assets.Studio2.Scripts.Managers;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Managers.ShortcutsManager.ForExampleShortcutsManagerScene
{
    public class TestSceneForShortcutsManagerExampleComponent : MonoBehaviour
    {
        private ILogger _logger;
        /// <summary>
        /// This is read from StudioRuntimeUnity on every access, so the manager must be set there
        /// before Start runs.
        /// </summary>
        private ShortcutsManager shortcutsManager => StudioRuntimeUnity.shortcutsManager;

        public void Awake()
        {
            // The logger is created in Awake so it exists before Start subscribes the callbacks
            // that use it.
            _logger = Logger.GetLogger<TestSceneForShortcutsManagerExampleComponent>().WithUnityContext(this);
        }

        void Start()
        {
            // Each callback captures this component, so it logs through this instance's logger.
            shortcutsManager.SubscribeToKeyboardShortcut("paste", () =>
            {
                _logger.Debug("Paste was called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("new-window", () =>
            {
                _logger.Debug("New windows was called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("undo", () =>
            {
                _logger.Debug("Default context: Undo action called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("shortcut1", () =>
            {
                _logger.Debug("Dashboard context: Shortcut 1 was called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("shortcut2", () =>
            {
                _logger.Debug("Dashboard context: Shortcut 2 was called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("shortcut3", () =>
            {
                _logger.Debug("Scene Context: Shortcut 3 was called!");
            });

            shortcutsManager.SubscribeToKeyboardShortcut("shortcut4", () =>
            {
                _logger.Debug("Scene Context: Shortcut 4 was called!");
            });

        }

        [Button]
        public void SetDashboardContext()
        {
            shortcutsManager.SetShortcutContext(ShortcutContextType.DashboardContext);
        }

        [Button]
        public void SetSceneContext()
        {
            shortcutsManager.SetShortcutContext(ShortcutContextType.SceneContext);
        }
    }
}
