/*
 * Builds a bare shortcuts manager from the shipped Windows and MacOs presets, with an EventSystem
 * in the scene. It checks that undo fires outside the scene context while delete does not.
 */
using System;
using Studio.Tests.Support;
using Studio2.Scripts.Managers.ShortcutsManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ShortcutsTests : UnityScene
    {
        static void Press(params Key[] keys)
        {
            // Keys go down in order, with a tick after each, so the modifier is already held when
            // the next key is pressed.
            foreach (var key in keys) { Keyboard.current[key].SetPressed(true); PlayerLoop.Tick(); }
            // All keys are released together and one final tick lets the release be seen.
            foreach (var key in keys) Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        [Fact]
        public void TheUndoKeysFireUndoWhileDeleteWaitsForTheSceneContext()
        {
            Create<EventSystem>();
            var manager = Create<ShortcutsManager>(m =>
            {
                Set(m, "windowsShortcutsPreset", ShippedAssetTests.Preset("Windows"));
                Set(m, "macOsShortcutsPreset", ShippedAssetTests.Preset("MacOs"));
            });
            int undone = 0, deleted = 0;
            manager.SubscribeToKeyboardShortcut("undo", () => undone++);
            manager.SubscribeToKeyboardShortcut("delete", () => deleted++);

            // The modifier follows the OS, matching the undo bindings checked in
            // ShippedAssetTests.
            Press(OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta, Key.Z);
            Press(Key.Delete);
            Assert.Equal((1, 0), (undone, deleted)); // delete is bound in the scene context only
        }
    }
}
