/*
 * Serializable UnityEvent over BaseEventData, so pointer listeners can be wired in the inspector.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    [System.Serializable]
    public class MouseEvent : UnityEvent<BaseEventData>
    {
    }
}
