using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>On the overlay behind a non-blocking popup: a click on it (outside the popup) is reported, so the popup
    /// can close.</summary>
    public class BlockerClickingBehaviour : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// FloatingPanel subscribes once, when it adds this component, and closes on any click.
        /// </summary>
        public event EventHandler<PointerEventData> onClick;

        public void OnPointerClick(PointerEventData eventData) => onClick?.Invoke(this, eventData);
    }
}
