/*
 * Receiver for scene objects that uses mouse enter and exit on the object's collider instead of UI
 * pointer events. Entering during a drag it accepts makes it the drop target and shows the
 * droppable cursor; leaving during a drag returns to the dragging cursor.
 */
using Assets.Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropReceiver3D : DragAndDropReceiverBase
    {
        private void OnMouseEnter()
        {
            if (isDragging && canReceiveSenderType)
            {
                hasPointerInFocusAndCanReceive = true;
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_DROPPABLE, true);
            }
        }
        private void OnMouseExit()
        {
            if (isDragging)
            {
                hasPointerInFocusAndCanReceive = false;
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_DRAGGING, true);
            }
        }
    }
}
