using System;
using Entities.Abstractions.Generics;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    /// <summary>
    /// Data class for any Context Menu item
    /// </summary>
    /// <param name="title">Display Name</param>
    /// <param name="action">The Action to be taken when called</param>
    /// <param name="subItems">Secondary sumenu options (leave null if this menu item has no submenu)</param>
    /// <param name="autoCloseOnExec">Does the Context Menu item close when this option is selected? </param>
    public class ContextMenuItem : IContextMenuItem
    {
        /// <summary>
        /// Each item owns its sub-item list; subOptions is never null.
        /// </summary>
        private readonly Action _callback;
        private readonly Action _postActionCallback;
        private readonly EventList<IContextMenuItem> _subItems;
        public string Title { get; private set; }
        public string KeyboardShortcut {get; private set;}
        public string TooltipText { get; private set; }

        public bool IsAvailable { get; private set; }
        ///The Icon to be used besides the Context Menu option name.
        public Texture2D Icon { get; private set; }
        public bool HasIcon => Icon != null;
        public bool AutoCloseOnExec { get; private set; } = true;
        public bool ShowSelectedIcon { get; private set; } = false;
        public bool IsSelected { get; private set; } = false;
        
        /// <summary>
        /// action must not be null, because Action invokes it unchecked. A null subItems becomes an
        /// empty list.
        /// </summary>
        public ContextMenuItem(string title, Action action, bool isAvailable = true, EventList<IContextMenuItem> subItems = null, Texture2D icon = null, bool autoCloseOnExec = true, bool showSelectedIcon = false, bool isSelected = false, Action postActionCallback = null, string keyboardShortcut = null, string tooltipText = null)
        {
            Title = title;
            _callback = action;
            _subItems = subItems ?? new EventList<IContextMenuItem>();
            IsAvailable = isAvailable;
            Icon = icon;
            AutoCloseOnExec = autoCloseOnExec;
            ShowSelectedIcon = showSelectedIcon;
            IsSelected = isSelected;
            _postActionCallback = postActionCallback;
            KeyboardShortcut = keyboardShortcut;
            TooltipText = tooltipText;
        }

        /// <summary>The same item under the other argument names the callers use (label/onClick, isEnabled/isActive/interactable,
        /// subMenuItems/children, shortcutKeyName, iconId), in the same order. The trailing params keeps calls that fit the
        /// constructor above on it.</summary>
        public ContextMenuItem(string label, Action onClick = null, bool isEnabled = true, EventList<IContextMenuItem> subMenuItems = null,
            Texture2D icon = null, bool autoCloseOnExec = true, bool showSelectedIcon = false, bool isSelected = false, Action postActionCallback = null,
            string keyboardShortcut = null, string tooltipText = null, bool isActive = true, bool interactable = true, System.Collections.Generic.IEnumerable<IContextMenuItem> children = null,
            string iconId = null, string shortcutKeyName = null, params object[] unused)
            : this(label, onClick ?? (() => { }), isEnabled && isActive && interactable, subMenuItems, icon, autoCloseOnExec, showSelectedIcon,
                isSelected, postActionCallback, shortcutKeyName ?? keyboardShortcut, tooltipText)
        {
            // isEnabled, isActive and interactable are combined with AND into IsAvailable.
            // shortcutKeyName wins over keyboardShortcut, and a null onClick becomes a no-op.
            IconId = iconId;
            // Children are appended after subMenuItems, into the passed list itself rather than a
            // copy.
            if (children != null)
                foreach (IContextMenuItem child in children)
                    _subItems.Add(child);
        }

        /// <summary>Names an icon of the icon set, for items made with an id instead of a texture.</summary>
        public string IconId { get; private set; }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// The post-action callback runs only after the main callback returns; if that throws, it
        /// is skipped.
        /// </summary>
        public void Action()
        {
            _callback.Invoke();
            _postActionCallback?.Invoke();
        }
        public EventList<IContextMenuItem> subOptions => _subItems;
    }

    /// <summary>
    /// Separator entry: it does nothing when chosen, never closes the menu, has no icon or sub
    /// options, and its title defaults to empty.
    /// </summary>
    public class ContextMenuDivider : IContextMenuItem
    {
        public string Title { get; private set; }
        public bool IsAvailable { get; private set; } = true;
        public Texture2D Icon { get; private set; }
        public bool HasIcon => false;
        public bool AutoCloseOnExec => false;
        public bool ShowSelectedIcon => false;
        public bool IsSelected => false;
        public string KeyboardShortcut =>null;
        public string TooltipText => null;

        public EventList<IContextMenuItem> subOptions { get; } = new EventList<IContextMenuItem>();
        
        public ContextMenuDivider(string title = "") => Title = title;

        public void Action()
        {
        }
    }
}
