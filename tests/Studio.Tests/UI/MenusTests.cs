using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.UI
{
    public class MenusTests : UiTestBase
    {
        GameObject MenuEntry(bool withSubmenu) => Template<ContextMenuViewEntry>(e =>
        {
            Scene.Set(e, "_shortcutKeysInstancer", Child<ShortcutKeysManager>(e, k => Scene.Set(k, "prefabSource", Template<KeyEntry>())));
            if (!withSubmenu) return;
            Scene.Set(e, "_hook", Child<FloatingPanelHookCustomPanel>(e));
            Scene.Set(e, "_instantiatedContextMenuPanelPrefab", Template<InstantiatedContextMenuPanel>(p =>
                Scene.Set(p, "_contextMenuSubOptionsManager", Child<ContextMenuSubOptionsManager>(p, m => Scene.Set(m, "prefabSource", MenuEntry(false)))))
                .GetComponent<InstantiatedContextMenuPanel>());
        });

        [Fact]
        public async Task Right_click_opens_the_menu_at_the_pointer_a_submenu_opens_on_hover_and_its_choice_runs_and_closes_the_menu()
        {
            await Boot();
            var menu = View.Create<ContextMenuPanel>(p => Scene.Set(p.GetComponentInChildren<ContextMenuViewManager>(true), "prefabSource", MenuEntry(true)));
            var invoker = View.Create<RightClickContextMenu>();
            var chosen = new List<string>();
            invoker.onContextMenuOpen += (_, _) =>
            {
                invoker.AddMenuItem(new ContextMenuItem("Undo", () => chosen.Add("undo"), keyboardShortcut: "undo"));
                invoker.AddDividerLine();
                invoker.AddMenuItem(new ContextMenuItem("Export", () => { }, subItems: new Entities.Abstractions.Generics.EventList<IContextMenuItem> { new ContextMenuItem("FBX", () => chosen.Add("fbx")) }));
            };
            Input.mousePosition = new Vector3(300, 200, 0);

            invoker.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.False(menu.IsVisible);
            invoker.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            Assert.True(menu.IsVisible);
            Assert.Equal(new Vector3(300, 200, 0), menu.transform.position);
            var entries = menu.GetComponentsInChildren<ContextMenuViewEntry>();
            Assert.Equal(new[] { "Undo", "", "Export" }, entries.Select(e => e.Title));
            Assert.Equal((true, 2), (entries[0].ShowKeyboardShortcuts, entries[0].GetComponentsInChildren<KeyEntry>().Length));

            entries[2].OnPointerEnter(new PointerEventData(EventSystem.current));
            Assert.True(entries[2].IsExpanded);
            entries[2].GetComponentInChildren<InstantiatedContextMenuPanel>().GetComponentInChildren<ContextMenuViewEntry>().SelectEntry();

            Assert.Equal(new[] { "fbx" }, chosen);
            Assert.False(menu.IsVisible);
            Assert.False(invoker.IsOpen);
        }
    }
}
