/*
 * Relays this object's pointer down and up and its drag begin, move and end callbacks as C#
 * events. Each one passes itself as sender and the unchanged PointerEventData. A callback with no
 * subscriber does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    public class MouseClickDragBehaviour : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public event EventHandler<PointerEventData> onPointerDown;
        public event EventHandler<PointerEventData> onPointerUp;
        
        public event EventHandler<PointerEventData> onDragStarted;
        public event EventHandler<PointerEventData> onDrag;
        public event EventHandler<PointerEventData> onDragEnded;

        public void OnPointerDown(PointerEventData eventData)
        {
            onPointerDown?.Invoke(this, eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            onDragStarted?.Invoke(this, eventData);
        }

        /// <summary>
        /// Called on each pointer move while a drag is active, between onDragStarted and
        /// onDragEnded.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            onDrag?.Invoke(this, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onDragEnded?.Invoke(this, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUp?.Invoke(this, eventData);
        }
    }
}
