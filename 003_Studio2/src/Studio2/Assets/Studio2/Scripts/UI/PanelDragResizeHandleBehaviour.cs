/*
 * Acts as a resize handle for a panel: it forwards pointer-down, drag and pointer-up to the
 * PanelDragResizeHandler above it and sets the mouse cursor. Cursor changes on hover are held back
 * while a drag runs. When the drag ends, the cursor is reset only if the pointer has already left
 * the handle, which hoverEnter tracks.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI
{
    public class PanelDragResizeHandleBehaviour : MouseClickDragBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private PanelDragResizeHandler handler;

        private bool hoverEnter;
        
        private void Awake()
        {
            // Needs a PanelDragResizeHandler on this object or a parent. All four subscriptions
            // are undone in OnDestroy.
            handler = GetComponentInParent<PanelDragResizeHandler>();
            onPointerDown += handler.OnDragBegin;
            onDrag += handler.OnDrag;
            onPointerUp += handler.OnDragEnd;
            handler.onDragEnd += OnDragEnd;
        }

        private void Update()
        {
            // Stays the last child so it draws over its siblings and is hit by UI raycasts before
            // them.
            if (transform.GetSiblingIndex() != transform.parent.childCount - 1)
            {
                transform.SetAsLastSibling();
            }
        }


        private void OnDestroy()
        {
            onPointerDown -= handler.OnDragBegin;
            onDrag -= handler.OnDrag;
            onPointerUp -= handler.OnDragEnd;
            handler.onDragEnd -= OnDragEnd;
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            hoverEnter = true;

            if (!handler.isDragging)
            {
                StudioMouseCursorManager.SetCursorState(GetMouseCursor(), false);
            }
        }

      

        public void OnPointerExit(PointerEventData eventData)
        {
            hoverEnter = false;
            
            
            if (!handler.isDragging)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, false);
            }
        }

        public void OnDragEnd(object e, float sizeExpanded)
        {
            if (!hoverEnter)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, false);
            }
        }

        private MouseCursorState GetMouseCursor()
        {
            // TOP and DOWN handles get the vertical resize cursor, LEFT and RIGHT handles the
            // horizontal one.
            return handler.handlePosition switch
            {
                HandlePosition.TOP or HandlePosition.DOWN => MouseCursorState.RESIZE_VERTICAL,
                HandlePosition.LEFT or HandlePosition.RIGHT => MouseCursorState.RESIZE_HORIZONTAL,
                _ => MouseCursorState.DEFAULT
            };
        }
    }
}
