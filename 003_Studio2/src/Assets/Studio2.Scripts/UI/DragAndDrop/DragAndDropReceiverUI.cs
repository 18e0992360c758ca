/*
 * UI receiver that adds a highlight overlay on Initialize and uses EventSystem pointer events to
 * become the drop target. Entering during an accepted drag shows the full highlight and the
 * droppable cursor; leaving returns to the semi highlight and the dragging cursor.
 */
using Assets.Studio2.Scripts.Managers;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropReceiverUI : DragAndDropReceiverBase, IPointerEnterHandler, IPointerExitHandler
    {
        public override void Initialize()
        {
            base.Initialize();

            SetupHighlighter();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (isDragging && canReceiveSenderType)
            {
                hasPointerInFocusAndCanReceive = true;
                SetHighlighterVisual(HighlighterState.FULL);
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_DROPPABLE, true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Ignores exits that move onto a child, which is still inside this receiver, so focus
            // is kept over nested elements.
            if (!eventData.fullyExited)
                return;

            if (isDragging)
            {
                hasPointerInFocusAndCanReceive = false;
                SetHighlighterVisual(canReceiveSenderType ? HighlighterState.SEMI : HighlighterState.HIDDEN);
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_DRAGGING, true);
            }
        }
    }
}
