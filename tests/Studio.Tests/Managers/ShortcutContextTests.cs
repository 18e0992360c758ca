/*
 * Checks how the shortcuts manager's contexts follow the UI context manager. The first test covers
 * which shortcuts fire on which canvas or mode. The second covers the Ctrl+/ help panel, which
 * lists contexts, their groups and their keys. Managers from ManagersScene returns the shortcuts
 * manager, and the help panel is assembled from nested row templates: key rows inside shortcut
 * rows inside group rows.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ShortcutContextTests : ManagersScene
    {
        [Fact]
        public void Scene_shortcuts_fire_only_in_the_scene_and_timeline_ones_only_in_the_clip_view()
        {
            var shortcuts = Managers();
            int deleted = 0, zoomed = 0;
            shortcuts.SubscribeToKeyboardShortcut("delete", () => deleted++);
            shortcuts.SubscribeToKeyboardShortcut("timeline-zoom-in", () => zoomed++);

            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            // The Scene canvas maps to LiveViewContext.
            Assert.Equal(ShortcutContextType.LiveViewContext, shortcuts.GetCurrentContextType());
            Press(Key.Delete);
            Press(Key.Equals);
            // Delete fires on the scene but Equals, bound to timeline zoom, does not, giving (1,
            // 0).
            Assert.Equal((1, 0), (deleted, zoomed));

            StudioUIManager.uiContextManager.SetIsInClipIsolationMode(true);
            Press(Key.Equals);
            Press(Key.Delete);
            // In clip isolation mode both shortcuts fire: delete still works and zoom becomes
            // available, giving (2, 1).
            Assert.Equal((2, 1), (deleted, zoomed));

            StudioUIManager.uiContextManager.SetIsInClipIsolationMode(false);
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
            Press(Key.Delete);
            Assert.Equal(ShortcutContextType.DashboardContext, shortcuts.GetCurrentContextType());
            // On the dashboard canvas delete is not bound, so the count stays at 2.
            Assert.Equal(2, deleted);
        }

        [Fact]
        public void Ctrl_slash_opens_the_shortcuts_help_on_the_current_context_listing_its_groups_and_keys()
        {
            var shortcuts = Managers();
            var keys = Row<KeyEntry>();
            // Each template holds a list that clones the inner template, so one shortcut row
            // brings its key rows with it.
            var shortcutRow = Row<KeyboardShortcutEntry>("shortcutKeysManager", List<ShortcutKeysManager>(keys));
            var groupRow = Row<ContextGroupEntry>("groupShortcutsManager", List<GroupShortcutsManager>(shortcutRow));
            var panel = Create<KeyboardShortcutsPanel>(p =>
            {
                Set(Get(p, "shortcutContextsManager"), "prefabSource", Row<ShortcutContextEntry>());
                Set(Get(p, "contextGroupsManager"), "prefabSource", groupRow);
            });
            // A dummy tracking manager is set directly on the panel's field.
            Set(panel, "mixPanelTrackingManager", new Assets.Studio2.Scripts.Managers.Dummy.StudioMixPanelTrackingManagerDummy());
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            // The canvas ends on Dashboard, which the help must open with selected.
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);

            Press(Ctrl, Key.Slash);
            Assert.True(panel.IsVisible);
            var contexts = panel.GetComponentsInChildren<ShortcutContextEntry>(true);
            // The order is checked too: Global, then Dashboard, then Scene.
            Assert.Equal(new[] { "Global", "Dashboard", "Scene" }, contexts.Select(c => c.ContextName));
            Assert.Equal("Dashboard", contexts.Single(c => c.IsSelected).ContextName);
            Assert.Equal(new[] { "Dashboard", "Selection", "Preview" }, panel.GetComponentsInChildren<ContextGroupEntry>(true).Select(g => g.GroupName));

            contexts[2].RequestSelect();
            // The tick applies the selection, after which the Scene context's groups, including
            // Timeline, are listed.
            PlayerLoop.Tick();
            Assert.Equal("Scene", contexts.Single(c => c.IsSelected).ContextName);
            Assert.Contains("Timeline", panel.GetComponentsInChildren<ContextGroupEntry>(true).Select(g => g.GroupName));
            var record = panel.GetComponentsInChildren<KeyboardShortcutEntry>(true).Single(e => e.ShortcutName == "Start / stop recording");
            // The expected modifier label follows the OS: "L Ctrl" on Windows, "L Meta" elsewhere.
            Assert.Equal(new[] { OperatingSystem.IsWindows() ? "L Ctrl" : "L Meta", "R" }, record.GetComponentsInChildren<KeyEntry>(true).Select(k => k.Key));

            // Pressing the same combination a second time closes the panel again.
            Press(Ctrl, Key.Slash);
            Assert.False(panel.IsVisible);
        }

    }
}
