/*
 * Raises the _onEnable UnityEvent set in the inspector each time this component becomes enabled,
 * including the first activation.
 */
using UnityEngine;
using UnityEngine.Events;
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine.EventSystems;

namespace Studio.Scripts.Jalvorix.UI.Panels.StudioEvents {
    public class OnEnableBehaviour : MonoBehaviour
    {
        [SerializeField]
        UnityEvent _onEnable = null;

        void OnEnable()
        {
            _onEnable.Invoke();
        }
    }
}
