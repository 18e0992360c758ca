/*
 * Describes one context menu entry. It has title, shortcut and tooltip text, an optional icon, and
 * availability and selection state. It also says whether the menu closes after its action runs,
 * and holds nested entries in an EventList, so menus can form a tree.
 */
using Entities.Abstractions.Generics;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.ContextMenu {
    public interface IContextMenuItem {

        /// <summary>
        /// Displayed on UI
        /// </summary>
        string Title { get; }
        string KeyboardShortcut { get; }
        string TooltipText { get; }

        /// <summary>
        /// Displayed on UI (optionally)
        /// </summary>
        Texture2D Icon { get; }

        bool HasIcon { get; }

        void Action();
        bool IsAvailable { get; }

        bool AutoCloseOnExec { get; }

        bool ShowSelectedIcon { get; }

        bool IsSelected { get; }

        EventList<IContextMenuItem> subOptions { get; }
    }

}
