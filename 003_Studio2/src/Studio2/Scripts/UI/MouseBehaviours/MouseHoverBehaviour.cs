/*
 * Raises inspector-assigned UnityEvents when the pointer enters or leaves this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    public class MouseHoverBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private MouseEvent onPointerEnter;
        [SerializeField] private MouseEvent onPointerExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter?.Invoke(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Only an exit from this object and all of its children is forwarded.
            if (eventData.fullyExited == false)
                return;
            
            onPointerExit?.Invoke(eventData);
        }
    }
}
