/*
 * One row of a context menu: it exposes the item's title, icon, shortcut and state to the view,
 * and manages a nested submenu panel for items that have sub-options. Hovering an available row
 * with sub-options opens that panel as a child of the row, refills it and hands it to the hook;
 * fully leaving the row destroys the panel. Selections from the row itself or from the submenu
 * pass through OnSelfOrSubItemSelected, which closes the submenu when asked and raises
 * onContextMenuEntrySelected to the owner.
 */
using Entities.Abstractions.Generics;
using Serilog;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Views.ComponentSelectorView;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources.ContextMenu;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Jalvorix.Smartsuit.Studio.FloatingPanel;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class ContextMenuViewEntry : DataViewEntryWithProperty<IContextMenuItem>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private InstantiatedContextMenuPanel _instantiatedContextMenuPanelPrefab;
        [SerializeField]
        private FloatingPanelHookCustomPanel _hook;
        [SerializeField]
        private ShortcutKeysManager _shortcutKeysInstancer;


        private InstantiatedContextMenuPanel _instantiatedContextMenuPanel;
        private Serilog.ILogger _logger;

        public event EventHandler<ContextMenuItemSelectedEventArgs> onContextMenuEntrySelected;

        protected override string ViewName => value.Title;
        public bool IsAvailable => value.IsAvailable;
        public bool HasSubItems => SubItems.Count > 0;
        public bool HasIcon => value.HasIcon;
        public bool ShowSelectedIcon => value.ShowSelectedIcon;
        public bool IsSelected => value.IsSelected;
        /// <summary>
        /// True only while a submenu panel exists and is visible.
        /// </summary>
        public bool IsExpanded => _instantiatedContextMenuPanel != null && _instantiatedContextMenuPanel.IsVisible;
        public bool IsHovered { get; private set; } = false;
        public bool IsMenuItem => value is ContextMenuItem;
        public bool IsDividerLine => value is ContextMenuDivider;
        public bool IsDividerTitleAvailable => value is ContextMenuDivider && !string.IsNullOrWhiteSpace(value.Title);
        /// <summary>
        /// Shortcuts show only when some keys were set and the row has no sub-options.
        /// </summary>
        public bool ShowKeyboardShortcuts => !_shortcutKeysInstancer.IsEmpty() && HasSubItems == false;
        public string Title => value.Title;
        public string TooltipText => value.TooltipText;
        public EventList<IContextMenuItem> SubItems => value.subOptions;
        public Texture2D IconTexture => value.Icon != null ? value.Icon : null;



        /// <summary>
        /// Must run after value is set, because it reads the item's shortcut name; the menu manager
        /// calls it when it creates the row.
        /// </summary>
        public void Initialize(Serilog.ILogger logger)
        {
            _logger = logger;
            if (string.IsNullOrWhiteSpace(value.KeyboardShortcut) == false)
            {
                SetKeyboardShortcut(value.KeyboardShortcut);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Unavailable rows ignore hover entirely and never open a submenu.
            if (IsAvailable == false)
            {
                return;
            }

            IsHovered = true;

            if (HasSubItems)
            {
                // The panel is created once and reused while it exists, but its data is refilled
                // on every enter.
                if (_instantiatedContextMenuPanel == null)
                {
                    _instantiatedContextMenuPanel = Instantiate(_instantiatedContextMenuPanelPrefab, this.transform);
                    _instantiatedContextMenuPanel.onContextMenuEntrySelected += InstantiatedContextMenuPanel_onContextMenuEntrySelected;
                }
                _instantiatedContextMenuPanel.OpenInstantiatedPanelWithData(SubItems);
                _hook.GrabControl(_instantiatedContextMenuPanel);
                
            }

            RaiseOnValueChanged();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsAvailable == false)
            {
                return;
            }

            // fullyExited is false when the pointer moved into a child, such as the submenu panel
            // placed under this row, so the submenu stays open while it is in use.
            if(eventData.fullyExited == false)
            {
                return;
            }
              
            DestroySubItemsMenu();

            IsHovered = false;

            RaiseOnValueChanged();

        }

        private void DestroySubItemsMenu()
        {
            if (_instantiatedContextMenuPanel == null)
            {
                return;
            }

            // Unsubscribes and hides the panel before destroying it. Clearing the field makes the
            // next hover build a fresh panel.
            _instantiatedContextMenuPanel.onContextMenuEntrySelected -= InstantiatedContextMenuPanel_onContextMenuEntrySelected;
            _instantiatedContextMenuPanel.SetPanelVisibility(false);
            Destroy(_instantiatedContextMenuPanel.gameObject);
            _instantiatedContextMenuPanel = null;
        }

        private void SetKeyboardShortcut(string shortcutName)
        {
            var shortcut = Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager.instance.GetShortcutByActionName(shortcutName);
            // An unknown action name leaves the shortcut list unchanged, but the view is still
            // refreshed.
            if (shortcut != null)
            {
                _shortcutKeysInstancer.SetShortcutsList(shortcut.GetInputCombinationList());
            }

            RaiseOnValueChanged();
        }

        private void InstantiatedContextMenuPanel_onContextMenuEntrySelected(object sender, ContextMenuItemSelectedEventArgs e)
        {
            OnSelfOrSubItemSelected(e);
        }

        private void OnSelfOrSubItemSelected(ContextMenuItemSelectedEventArgs e)
        {
            // The same args are passed up unchanged, so each nesting level closes its own submenu
            // when the item asks to.
            if (e.CloseContextMenu)
            {
                DestroySubItemsMenu();
            }

            onContextMenuEntrySelected?.Invoke(this, e);
        }

        public void SelectEntry()
        {
            // Rows with sub-options cannot be selected themselves; they act through their submenu.
            if(HasSubItems)
            {
                return;
            }

            OnSelfOrSubItemSelected(new ContextMenuItemSelectedEventArgs(value));
        }

        public void OnMenuClosed()
        {
            // Closes the submenu panel without destroying it.
            if (_instantiatedContextMenuPanel != null)
            {
                _instantiatedContextMenuPanel.OnMenuClosed();
            }
        }
    }
}
