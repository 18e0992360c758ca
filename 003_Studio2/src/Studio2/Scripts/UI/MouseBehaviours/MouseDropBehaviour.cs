/*
 * Forwards a drop onto this object to the _onDrop UnityEvent assigned in the inspector.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    public class MouseDropBehaviour : MonoBehaviour, IDropHandler
    {
        public MouseEvent _onDrop;
        public void OnDrop(PointerEventData eventData)
        {
            _onDrop.Invoke(eventData);
        }
    }
}
