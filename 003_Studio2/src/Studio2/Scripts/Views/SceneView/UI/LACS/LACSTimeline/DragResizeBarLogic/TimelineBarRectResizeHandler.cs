/*
 * Adds cursor feedback to the base resize handle. The cursor shows a horizontal resize shape on
 * hover and goes back to default when the pointer leaves or a drag ends away from the handle.
 * Hover changes leave the cursor alone while isDragging is set.
 */
using Assets.Studio2.Scripts.Managers;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic
{
    public class TimelineBarRectResizeHandler : TimelineBarRectResizeHandlerBase
    {
        public override void OnEndDrag(PointerEventData eventData)
        {
            // The base runs first, so its dragging-false and resize-end events fire before the
            // cursor reset.
            base.OnEndDrag(eventData);

            if (!hoverEnter)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (!isDragging)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.RESIZE_HORIZONTAL);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (!isDragging)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
        }
    }
}
