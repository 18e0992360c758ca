/*
 * Resize handle for one side of a timeline bar. It turns drag callbacks into start and end events
 * tagged with the handle side, pointer deltas for each drag step, and a dragging flag. Minimum and
 * maximum dimensions are exposed for listeners, but this class clamps nothing itself. Subclasses
 * override the virtual callbacks to add cursor feedback or to recompute limits.
 */
using System;
using Entities.Helper;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic
{
    public class TimelineBarRectResizeHandlerBase :
        MonoBehaviour,
        IDragHandler, IPointerEnterHandler, IPointerExitHandler,
        IEndDragHandler, IBeginDragHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        public Vector2 minimumDimmensions { protected set; get; } = new Vector2(50f, 50f);
        /// <summary>
        /// x is replaced with the screen width in Awake, while y stays 100.
        /// </summary>
        public Vector2 maximumDimmensions { protected set; get; } = new Vector2(0f, 100f);

        /// <summary>
        /// When false, OnDrag drops the deltas, but the start and end events still fire.
        /// </summary>
        protected bool canBeResized = true;
        protected bool hoverEnter = false;
        protected bool isDragging = false;
        public ResizeType type;

        private ResizeHandlerSide handlerSide;

        public event EventHandler<ResizeHandlerSide> onResizeBarStart;
        public event EventHandler<Vector2> onBarResize;
        public event EventHandler<ResizeHandlerSide> onResizeBarEnd;
        public event EventHandler<bool> onDraggingChanged;

        private void Awake()
        {
            maximumDimmensions = new Vector2(Screen.width, maximumDimmensions.y);
            // Any type other than Left maps to the RIGHT side.
            if (type == ResizeType.Left)
                handlerSide = ResizeHandlerSide.LEFT;
            else
                handlerSide = ResizeHandlerSide.RIGHT;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            onResizeBarStart?.Invoke(this, handlerSide);
            if (hoverEnter)
                onDraggingChanged?.Invoke(this, true);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Checked before the event, so a handle that cannot resize sends no deltas at all.
            if (!canBeResized)
                return;

            onBarResize?.Invoke(this, eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            onDraggingChanged?.Invoke(this, false);
            onResizeBarEnd?.Invoke(this, handlerSide);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            hoverEnter = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            hoverEnter = false;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Pointer down already reports dragging true while hovering, so it can fire before
            // OnBeginDrag does.
            if (hoverEnter)
                onDraggingChanged?.Invoke(this, true);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            onDraggingChanged?.Invoke(this, false);
        }

        public void UpdateDragging(bool parameter)
        {
            // Set from outside. Subclasses read it to skip cursor changes during a drag.
            isDragging = parameter;
        }
    }
}
