/*
 * Builds a context menu from four items, one of them a divider and one with a shortcut key. It
 * checks the titles of the rows shown, which row has a divider title, which shows shortcuts, and
 * that Delete has a single key entry. Selecting an item runs its action, and the menu asks to
 * close only for items that close themselves.
 */
using System.Linq;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ContextMenuTests : ManagersScene
    {
        [Fact]
        public void Choosing_a_menu_item_runs_it_and_closes_the_menu_unless_it_stays_open_and_items_show_their_shortcut_keys()
        {
            Managers();
            int renamed = 0, toggled = 0, closes = 0;
            // Show grid turns off auto close, so selecting it runs its action without a close
            // request.
            var items = new EventList<IContextMenuItem>
            {
                new ContextMenuItem("Rename", () => renamed++),
                new ContextMenuDivider("Danger"),
                new ContextMenuItem("Delete", () => { }, keyboardShortcut: "delete"),
                new ContextMenuItem("Show grid", () => toggled++, autoCloseOnExec: false),
            };
            // The row prefab carries a shortcut keys list whose own row is a key entry, so each
            // shortcut shows as key entries inside its row.
            var menu = Create<ContextMenuViewManager>(m =>
                Set(m, "prefabSource", Row<ContextMenuViewEntry>("_shortcutKeysInstancer", List<ShortcutKeysManager>(Row<KeyEntry>()))));
            menu.onRequestCloseContextMenu += (_, _) => closes++;
            menu.SetDataSource(items);

            var entries = menu.GetComponentsInChildren<ContextMenuViewEntry>();
            Assert.Equal(new[] { "Rename", "Danger", "Delete", "Show grid" }, entries.Select(e => e.Title));
            Assert.True(entries[1].IsDividerTitleAvailable);
            Assert.True(entries[2].ShowKeyboardShortcuts && !entries[0].ShowKeyboardShortcuts);
            Assert.Equal("Delete", Assert.Single(entries[2].GetComponentsInChildren<KeyEntry>()).Key);

            entries[3].SelectEntry();
            // Show grid gives (0, 1, 0) with no close; selecting Rename next adds one run and one
            // close, giving (1, 1, 1).
            Assert.Equal((0, 1, 0), (renamed, toggled, closes));
            entries[0].SelectEntry();
            Assert.Equal((1, 1, 1), (renamed, toggled, closes));
        }
    }
}
