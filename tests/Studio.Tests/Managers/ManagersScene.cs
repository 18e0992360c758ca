/*
 * Base for Unity scene tests that need the main scene's UI and shortcut managers or list row
 * prefabs. Managers creates an EventSystem, a StudioUIManager with an empty config, a
 * ShortcutsManager given the shipped Windows and macOS presets, and then a
 * UiShortcutsContextManager, in that order. Press drives key chords through the input system's
 * current keyboard. Row and List build prefab hierarchies under one shared inactive "assets"
 * object, and List points a list component's prefabSource at a row prefab.
 */
using System;
using System.Reflection;
using Studio.Tests.Support;
using Studio2.Scripts.Managers.ShortcutsManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Studio.Tests.Managers
{
    /// <summary>Views built with the Unity scene helper beside the main scene's managers, and list row prefabs.</summary>
    public abstract class ManagersScene : UnityScene
    {
        /// <summary>
        /// Shortcut chords use left Ctrl on Windows and the left Meta (Command) key on every other
        /// system.
        /// </summary>
        protected static readonly Key Ctrl = OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta;

        protected static void Press(params Key[] keys)
        {
            // Each key goes down with its own tick, so Press(Ctrl, Key.Z) holds Ctrl for a frame
            // before Z arrives. All keys are then released together, and one final tick lets the
            // release be seen.
            foreach (var key in keys) { Keyboard.current[key].SetPressed(true); PlayerLoop.Tick(); }
            foreach (var key in keys) Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        /// <summary>The UI and shortcut managers of the main scene, the shortcuts following the UI context.</summary>
        protected ShortcutsManager Managers()
        {
            Create<EventSystem>();
            Create<StudioUIManager>(m => Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            var shortcuts = Create<ShortcutsManager>(m =>
            {
                Set(m, "windowsShortcutsPreset", ShippedAssetTests.Preset("Windows"));
                Set(m, "macOsShortcutsPreset", ShippedAssetTests.Preset("MacOs"));
            });
            Create<UiShortcutsContextManager>();
            return shortcuts;
        }

        protected static object Get(object target, string field)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        /// <summary>
        /// The static constructor makes this parent inactive, so every row prefab added under it
        /// stays inactive in the hierarchy instead of running as a live scene object.
        /// </summary>
        static readonly GameObject Assets = new GameObject("assets");
        static ManagersScene() => Assets.SetActive(false);

        /// <summary>A list row prefab: the row component, and the list under it (field) when it has one.</summary>
        protected static GameObject Row<T>(string field = null, Func<Transform, Component> list = null) where T : Component
        {
            var row = new GameObject("prefab" + typeof(T).Name);
            row.transform.SetParent(Assets.transform);
            var c = row.AddComponent<T>();
            // When field is given, list must be given too; it is called with the row's transform,
            // so the created list object sits under the row.
            if (field != null) Set(c, field, list(row.transform));
            return row;
        }

        protected static Func<Transform, Component> List<T>(GameObject prefab) where T : Component => parent =>
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent);
            var list = go.AddComponent<T>();
            Set(list, "prefabSource", prefab);
            return list;
        };

    }
}
