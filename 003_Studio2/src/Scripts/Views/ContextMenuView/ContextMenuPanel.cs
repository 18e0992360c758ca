/*
 * Popup panel that shows context-menu entries. Its own item list is handed once, in Awake, to a
 * view manager that builds the entry views. Each invoker's list is then linked into this same
 * object rather than replacing it. Setting an arrow direction moves the RectTransform's anchors
 * and pivot and raises a change notification for the Show*Arrow flags. Closing unlinks and empties
 * the list and tells the view manager. The view manager can also request the close itself. Every
 * LateUpdate keeps the panel inside the screen.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources.ContextMenu;
using UnityEngine;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class ContextMenuPanel : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Kept as one instance because the view manager holds it from Awake onward; swapping the
        /// object would leave the manager watching a stale list.
        /// </summary>
        private readonly LinkedEventList<IContextMenuItem> _menuItems = new LinkedEventList<IContextMenuItem>();
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.RIGHT_CLICK_CONTEXT_MENU_VIEW;
        [SerializeField] private ContextMenuViewManager _instancer;

        public LinkedEventList<IContextMenuItem> MenuItems => _menuItems;

        protected virtual ContextMenuArrowDirections ArrowDirection { get; set; }

        protected override void Awake()
        {
            base.Awake();

            _instancer.SetDataSource(_menuItems);
            _instancer.onRequestCloseContextMenu += Instancer_onRequestCloseContextMenu;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _instancer.onRequestCloseContextMenu -= Instancer_onRequestCloseContextMenu;
        }

        /// <summary>
        /// LateUpdate runs after Update, so positions set earlier in the frame, such as a move to
        /// the click point, are constrained before drawing.
        /// </summary>
        protected void LateUpdate()
        {
            ConstrainInScreen();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            // Unlinking stops the invoker's list from feeding the panel after it closes.
            _menuItems.UnLinkAndClear();
            _instancer.OnMenuClosed();
        }

        //========= Event handlers
        
        private void Instancer_onRequestCloseContextMenu(object sender, EventArgs e)
        {
            CloseFloatingPanel();
        }
        
        //========= Public methods
        
        public void SetDataSource(Entities.Abstractions.Generics.EventList<IContextMenuItem> newDataSource)
        {
            _menuItems.LinkTo(newDataSource);
        }

        public void SetArrowDirection(ContextMenuArrowDirections arrowDirection)
        {
            ArrowDirection = arrowDirection;

            // The vector sets anchor and pivot together. For example, TOP gives (0.5, 1), so the
            // panel's position refers to the middle of its top edge, just below an upward arrow.
            switch (ArrowDirection)
            {
                case ContextMenuArrowDirections.TOP:
                    SetAnchorAndPivot(new Vector2(0.5f, 1f));
                    break;
                case ContextMenuArrowDirections.BOTTOM:
                    SetAnchorAndPivot(new Vector2(0.5f, 0f));
                    break;
                case ContextMenuArrowDirections.LEFT:
                    SetAnchorAndPivot(new Vector2(0f, 0.5f));
                    break;
                case ContextMenuArrowDirections.RIGHT:
                    SetAnchorAndPivot(new Vector2(1f, 0.5f));
                    break;
                case ContextMenuArrowDirections.TOP_RIGHT:
                    SetAnchorAndPivot(new Vector2(1f, 1f));
                    break;
                // NONE and any unlisted value place the panel by its top-left corner (0, 1).
                case ContextMenuArrowDirections.NONE:
                default:
                    SetAnchorAndPivot(new Vector2(0f, 1f));
                    break;
            }

            // Notifies bindings so the Show*Arrow properties are re-read.
            RaiseOnValueChanged();
        }

        private void SetAnchorAndPivot(Vector2 value)
        {
            var rectTransform = UnityHelper.GetRectTransform(this);

            rectTransform.anchorMin = value;
            rectTransform.anchorMax = value;
            rectTransform.pivot = value;

        }

        /// <summary>
        /// At most one of these is true; NONE leaves all of them false.
        /// </summary>
        public bool ShowTopArrow => ArrowDirection == ContextMenuArrowDirections.TOP;
        public bool ShowTopRightArrow => ArrowDirection == ContextMenuArrowDirections.TOP_RIGHT;
        public bool ShowBottomArrow => ArrowDirection == ContextMenuArrowDirections.BOTTOM;
        public bool ShowLeftArrow => ArrowDirection == ContextMenuArrowDirections.LEFT;
        public bool ShowRightArrow => ArrowDirection == ContextMenuArrowDirections.RIGHT;
    }
}
