/*
 * Turns Unity drag and pointer callbacks on a timeline bar into plain events: drag start, pointer
 * delta per drag step, drag end, and a dragging flag. It also switches the mouse cursor between
 * the move shape and the default one. Listeners decide what the deltas do. They read the
 * configured axis through GetDragType and report their own drag state through SetDragging, which
 * stops hover enter and exit from changing the cursor in mid-drag.
 */
using Assets.Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic
{
    public class TimelineBarRectDragableObject :
        MonoBehaviour,
        IDragHandler, IBeginDragHandler, IEndDragHandler,
        IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private DragType dragType = DragType.Horizontal;
        private bool hoverEnter = false;
        /// <summary>
        /// Set only from outside through SetDragging.
        /// </summary>
        private bool IsDragging;

        public event System.EventHandler onDragBarStart;
        public event System.EventHandler<Vector2> onDragBar;
        public event System.EventHandler onDragBarEnd;
        public event System.EventHandler<bool> onDraggingChanged;

        public void OnBeginDrag(PointerEventData eventData)
        {
            onDragBarStart?.Invoke(this, System.EventArgs.Empty);
            // Dragging true is reported only when the drag starts with the pointer over the bar.
            if (hoverEnter)
                onDraggingChanged?.Invoke(this, true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // delta is the pointer movement since the last drag event, in screen space. dragType
            // is not applied here.
            onDragBar?.Invoke(this, eventData.delta);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // This resets the cursor early if the pointer has already left the bar. The last call
            // below resets it again in every case.
            if (!hoverEnter)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);

            onDraggingChanged?.Invoke(this, false);
            onDragBarEnd?.Invoke(this, System.EventArgs.Empty);
            StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (hoverEnter)
                onDraggingChanged?.Invoke(this, false);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onDraggingChanged?.Invoke(this, false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hoverEnter = true;
            // While a drag is in progress, leave whatever cursor the drag set.
            if (!IsDragging)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.MOVE_4_WAYS);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hoverEnter = false;
            if (!IsDragging)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
        }

        public void SetDragging(bool parameter)
        {
            IsDragging = parameter;
        }

        public DragType GetDragType()
        {
            return dragType;
        }
    }
}
