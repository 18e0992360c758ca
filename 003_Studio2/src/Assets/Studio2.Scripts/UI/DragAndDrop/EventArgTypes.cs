/*
 * Event payloads for drag-and-drop: the picked sender with its grab point, the dropped sender, and
 * a completed operation that names the sender, the receiver and the single matched type.
 */
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class ObjectPickedEventArgs : EventArgs
    {
        public DragAndDropSender Sender;
        /// <summary>
        /// Pointer position inside the sender's rect in 0..1 coordinates; the dragged image later
        /// uses it as its pivot, so the image keeps the grab offset.
        /// </summary>
        public Vector2 MousePositionNormalizedInRectTransform;
        public ObjectPickedEventArgs(DragAndDropSender sender, Vector2 mousePositionNormalized) 
        { 
            Sender = sender;
            MousePositionNormalizedInRectTransform = mousePositionNormalized;
        }
    }
    public class ObjectDroppedEventArgs : EventArgs
    {
        public DragAndDropSender Sender;
        public ObjectDroppedEventArgs(DragAndDropSender sender) { Sender = sender; }
    }
    public class DragAndDropOperationEventArgs : EventArgs
    {
        public DragAndDropSender sender;
        public DragAndDropReceiverBase receiver;
        /// <summary>
        /// Holds one type per event; a drop that shares several types raises several of these.
        /// </summary>
        public DragAndDropObjectType operationType;
        public DragAndDropOperationEventArgs(DragAndDropSender sender, DragAndDropReceiverBase receiver, DragAndDropObjectType operationType)
        {
            this.sender = sender;
            this.receiver = receiver;
            this.operationType = operationType;
        }
    }
}
