/*
 * Carries the action to run for a chosen context menu item, and whether the menu should close
 * afterwards.
 */
using Studio2.Scripts.Models.Sources.ContextMenu;
using System;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class ContextMenuItemSelectedEventArgs : EventArgs
    {
        public Action ItemAction { get; }
        public bool CloseContextMenu { get; }

        /// <summary>
        /// Has no action to run, and the menu closes.
        /// </summary>
        public ContextMenuItemSelectedEventArgs()
        {
            CloseContextMenu = true;
        }

        public ContextMenuItemSelectedEventArgs(IContextMenuItem item)
        {
            ItemAction = item.Action;
            CloseContextMenu = item.AutoCloseOnExec;
        }
    }
}
