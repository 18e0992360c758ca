using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// "GraphKeyDragController" is a script that is recieving the IDrag event from their buttons and sends
    /// them to the GraphKeyPanel that initializes them
    /// </summary>
    public class GraphKeyDragController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// This method will send an event when the GraphKey starts dragging
        /// </summary>
        public event EventHandler<PointerEventData> onGraphKeyBeginDragging;

        /// <summary>
        /// This event will send an event when the dragg operation is complete
        /// </summary>
        public event EventHandler<PointerEventData> onGraphKeyEndedDragging;
        /// <summary>
        /// This event will send an event as long as the object is being dragged
        /// </summary>
        public event EventHandler<PointerEventData> onGraphKeyDragging;

        /// <summary>
        /// Sends the event that the key is begining dragging
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // With no subscribers nothing is raised, but the event is still marked used below.
            onGraphKeyBeginDragging?.Invoke(this, eventData);
            // Marks the pointer event as used, so handlers that check its used flag can skip it.
            eventData.Use();
        }
     
        /// <summary>
        /// Sends the event while the key is begining dragging
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // Raised once per pointer movement for the whole drag, between the begin and end
            // events.
            onGraphKeyDragging?.Invoke(this, eventData);
            eventData.Use();
        }
        
        /// <summary>
        /// Sends the event that the dragg ended
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            onGraphKeyEndedDragging?.Invoke(this, eventData);
            eventData.Use();
        }
    }
}
