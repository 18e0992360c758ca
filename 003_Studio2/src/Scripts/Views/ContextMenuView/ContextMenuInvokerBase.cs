/*
 * Opens a shared context menu panel when the object is clicked, after filtering by the configured
 * mouse button. Each opening first clears the item list, then runs a callback that fills it. By
 * default the callback calls the subclass hook and the open event, where subscribers call
 * AddMenuItem and the related methods. The filled list is linked into the panel, which is looked
 * up once by identity and cached. The panel is then shown, either through a hook or directly. When
 * the panel closes, the close hook and event run, and the handler then removes itself.
 */
using System;
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Models.Sources.ContextMenu;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public abstract class ContextMenuInvokerBase : InjectableMonoBehaviour, IPointerClickHandler
    {
        //========= Inspector fields

        [SerializeField] public InvokerType menuInvokerType;
        [SerializeField] protected bool moveFloatingPanelToClickPosition;
        [SerializeField] protected ContextMenuArrowDirections _contextMenuDirection = ContextMenuArrowDirections.TOP;
        [SerializeField] protected FloatingPanelHookOnRequest floatingPanelHookOnRequest;

        //========= Private fields
        
        private ContextMenuPanel m_panel;
        /// <summary>
        /// The one list this invoker fills; the panel links to it on every opening, so entries
        /// added here are the ones the menu shows.
        /// </summary>
        protected readonly Entities.Abstractions.Generics.EventList<IContextMenuItem> contextDataSource = new Entities.Abstractions.Generics.EventList<IContextMenuItem>();

        //========= Abstract fields
        
        protected abstract FloatingPanelIdentity floatingPanelIdentity { get; }

        //========= Events

        public event EventHandler onContextMenuOpen;
        public event EventHandler onContextMenuClosed;

        //========= Properties

        private ContextMenuPanel panel
        {
            get
            {
                // Looked up lazily and cached; a destroyed panel compares equal to null under
                // Unity's operator, so it would be fetched again.
                if (m_panel == null)
                {
                    m_panel = FloatingPanel.Get<ContextMenuPanel>(floatingPanelIdentity);
                }

                return m_panel;
            }
        }

        //========= Unity methods
        
        protected virtual void Start()
        {
            
        }

        //========= Virtual methods
        
        protected virtual void OnContextMenuOpen()
        {
        }

        protected virtual void OnContextMenuClose()
        {
        }

        //========= IPointerClickHandler implementation
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Button filter: NONE never opens, ON_RIGHT_CLICK needs right, ON_CLICK needs left,
            // ON_ANY_CLICK accepts left or right but not middle; any other type passes through and
            // opens.
            if (menuInvokerType == InvokerType.NONE)
                return;

            if (menuInvokerType == InvokerType.ON_RIGHT_CLICK && eventData.button != PointerEventData.InputButton.Right)
                return;

            if (menuInvokerType == InvokerType.ON_CLICK && eventData.button != PointerEventData.InputButton.Left)
                return;

            if (menuInvokerType == InvokerType.ON_ANY_CLICK && eventData.button != PointerEventData.InputButton.Left && eventData.button != PointerEventData.InputButton.Right)
                return;

            OpenContextMenu();
        }

        //========= Public methods

        /// <summary>
        /// Not recommended to use this method, use public void OpenContextMenu() instead
        /// </summary>
        public void OpenContextMenu(Action<ContextMenuInvokerBase> callback)
        {
            // Starts each opening from an empty list so entries from a previous opening are not
            // carried over.
            ClearMenuEntries();
            callback.Invoke(this);

            panel.SetArrowDirection(_contextMenuDirection);
            panel.SetDataSource(contextDataSource);

            // With no items nothing is shown, and the close handler is not attached, so no close
            // event follows this call; a null item list does not compare equal to 0 and continues.
            if (panel.MenuItems?.Count == 0)
                return;

            // With a hook, the hook is moved and takes control instead of the panel being opened
            // here directly.
            if (floatingPanelHookOnRequest != null)
            {
                if (moveFloatingPanelToClickPosition)
                {
                    // Input.mousePosition is in screen pixels and is assigned as a world position
                    // unchanged.
                    floatingPanelHookOnRequest.transform.position = Input.mousePosition;
                }

                floatingPanelHookOnRequest.GrabControl();
            }
            else
            {
                if (moveFloatingPanelToClickPosition)
                {
                    panel.PanelTransform.position = Input.mousePosition;
                }

                panel.OpenFloatingPanel();
            }
            
            // Attached after the panel is shown, and detached in the handler on close, so each
            // shown menu reports its closing once.
            panel.onPanelClose += Panel_onPanelClose;
        }

        public void OpenContextMenu()
        {
            // The open hook and event run inside the callback, after the list is cleared and
            // before it is linked into the panel.
            OpenContextMenu(invoker => { OnContextMenuOpen(); onContextMenuOpen?.Invoke(invoker, EventArgs.Empty); });
        }

        public bool IsOpen => panel.IsVisible;

        public void AddMenuItem(ContextMenuItem item)
        {
            // Null items are ignored rather than added as entries.
            if (item == null)
                return;

            contextDataSource.Add(item);
        }

        /// <summary>
        /// Appends menu items.
        /// </summary>
        /// <param name="items">The items to add.</param>
        public void AddMenuItems(List<IContextMenuItem> items)
        {
            if (items == null || items.Count == 0)
                return;

            contextDataSource.AddRange(items);
        }

        public void AddDividerLine()
        {
            contextDataSource.Add(new ContextMenuDivider());
        }

        public void AddDividerLine(string title)
        {
            contextDataSource.Add(new ContextMenuDivider(title));
        }

        public void ClearMenuEntries()
        {
            contextDataSource.Clear();
        }

        public bool HasEntries()
        {
            return contextDataSource.Count > 0;
        }

        //========= Event handlers
        
        private void Panel_onPanelClose(object sender, EventArgs e)
        {
            // The subclass hook runs before external subscribers hear of the close.
            OnContextMenuClose();

            onContextMenuClosed?.Invoke(this, EventArgs.Empty);

            (sender as ContextMenuPanel).onPanelClose -= Panel_onPanelClose;
        }
    }
}
