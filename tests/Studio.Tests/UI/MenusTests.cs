/*
 * Tests context menus and the generic dropdown: right-click and left-click menus opened through
 * their invokers, submenus that expand on hover, actions that run when chosen, failures reported
 * in the error popup, and a dropdown field sizing its panel. MenuEntry builds row templates
 * recursively: a row with a submenu gets a hook and a submenu panel whose rows come from
 * MenuEntry(false), so nesting stops at one level. Menu items are supplied by the invoker's open
 * event each time a menu opens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class MenusTests : UiTestBase
    {
        /// <summary>
        /// Every row gets a shortcut key manager; only rows with a submenu also get the hook and
        /// the submenu panel template.
        /// </summary>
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
            // The items are Undo with a shortcut, a divider and Export with one sub-item, in that
            // order.
            invoker.onContextMenuOpen += (_, _) =>
            {
                invoker.AddMenuItem(new ContextMenuItem("Undo", () => chosen.Add("undo"), keyboardShortcut: "undo"));
                invoker.AddDividerLine();
                invoker.AddMenuItem(new ContextMenuItem("Export", () => { }, subItems: new EventList<IContextMenuItem> { new ContextMenuItem("FBX", () => chosen.Add("fbx")) }));
            };
            // Right-click menus open at this pointer position.
            Input.mousePosition = new Vector3(300, 200, 0);

            // A left click on the right-click invoker is ignored.
            invoker.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.False(menu.IsVisible);
            invoker.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            Assert.True(menu.IsVisible);
            Assert.Equal(new Vector3(300, 200, 0), menu.transform.position);
            var entries = menu.GetComponentsInChildren<ContextMenuViewEntry>();
            // The divider row has an empty title.
            Assert.Equal(new[] { "Undo", "", "Export" }, entries.Select(e => e.Title));
            // Undo's shortcut resolves to two keys, the modifier and Z.
            Assert.Equal((true, 2), (entries[0].ShowKeyboardShortcuts, entries[0].GetComponentsInChildren<KeyEntry>().Length));

            // Hovering Export expands its submenu.
            entries[2].OnPointerEnter(new PointerEventData(EventSystem.current));
            Assert.True(entries[2].IsExpanded);
            // Choosing the sub-entry runs its action and closes the whole menu, and the invoker
            // then reports itself closed.
            entries[2].GetComponentInChildren<InstantiatedContextMenuPanel>().GetComponentInChildren<ContextMenuViewEntry>().SelectEntry();

            Assert.Equal(new[] { "fbx" }, chosen);
            Assert.False(menu.IsVisible);
            Assert.False(invoker.IsOpen);
        }

        [Fact]
        public async Task Left_click_opens_the_menu_at_its_hook_with_the_top_arrow_and_a_failing_choice_shows_its_error()
        {
            await Boot();
            var box = View.Create<ErrorPopupPanel>();
            var menu = View.Create<LeftClickContextMenuPanel>(p => Scene.Set(p.GetComponentInChildren<ContextMenuViewManager>(true), "prefabSource", MenuEntry(false)));
            // The hook is placed at (40, 500) with the identity for menus opened from a panel
            // hook.
            var invoker = View.Create<LeftClickContextMenu>(i =>
            {
                var hook = i.GetComponentInChildren<FloatingPanelHookOnRequest>(true);
                hook.identity = FloatingPanelIdentity.CONTEXT_MENU_FROM_PANEL_HOOK;
                hook.transform.position = new Vector3(40, 500, 0);
            });
            // The only item throws an ErrorCodeException when chosen.
            invoker.onContextMenuOpen += (_, _) => invoker.AddMenuItem(new ContextMenuItem("Delete scene", () => throw new ErrorCodeException(ErrorCode.DELETE_SCENE_FAILED)));

            invoker.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            // A tick lets the menu open and be positioned before it is checked.
            PlayerLoop.Tick();
            Assert.True(menu.IsVisible && menu.ShowTopArrow);
            Assert.Equal(new Vector3(50, 500, 0), menu.transform.position); // at the hook, nudged to keep its 100 wide body on screen
            menu.GetComponentInChildren<ContextMenuViewEntry>().SelectEntry();

            // The error code is shown as its readable title in the error popup, and the menu still
            // closes.
            Assert.Equal("Failed to delete scene", box.ErrorTitle);
            Assert.False(menu.IsVisible);
        }

        [Fact]
        public async Task Dropdown_opens_sized_to_the_field_with_the_current_option_selected_and_reports_the_pick_once_open()
        {
            await Boot();
            // Each dropdown row is 30 high.
            var panel = View.Create<GenericDropdownPanel>(p => Scene.Set(p.GetComponentInChildren<GenericDropdownManager>(true), "prefabSource",
                Template<DropdownSelectionEntry>(e => ((RectTransform)e.transform).sizeDelta = new Vector2(0, 30))));
            var field = View.Create<GenericDropdownField>(f =>
            {
                // The field's hook targets the dropdown panel, and the field is 200 by 30.
                f.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
                ((RectTransform)f.transform).sizeDelta = new Vector2(200, 30);
            });
            var options = new EventList<GenericDropdownOption> { new GenericDropdownOption("Name"), new GenericDropdownOption("Date"), new GenericDropdownOption("Size", isLocked: true) };
            int requests = 0;
            // Options arrive on the open request, with "Date" as the current option and "Size"
            // locked.
            field.onDropdownOpenRequest += (_, _) => { requests++; field.InitializeDropdown(options, "Date"); };
            GenericDropdownOption chosen = null;
            field.onDropdownOptionSelected += (_, o) => chosen = o;
            var button = field.GetComponentInChildren<Button>();
            button.onClick.AddListener(field.RequestOpenDropdown);

            Click(button);
            Assert.True(panel.IsVisible);
            // The panel takes the field's width of 200 and a height of three rows at 30 each,
            // which is 90.
            Assert.Equal(new Vector2(200, 90), ((RectTransform)panel.transform).sizeDelta);
            var rows = panel.GetComponentsInChildren<DropdownSelectionEntry>();
            // Only the current option, "Date", is marked selected.
            Assert.Equal(new[] { false, true, false }, rows.Select(r => r.isSelected));
            Click(button);
            // The second click comes while the panel is open, so no second open request is made.
            Assert.Equal(1, requests);
            // Picking "Name" reports it and closes the panel.
            rows[0].RequestSelect();

            Assert.Equal("Name", chosen.Name);
            Assert.False(panel.IsVisible);
        }
    }
}
