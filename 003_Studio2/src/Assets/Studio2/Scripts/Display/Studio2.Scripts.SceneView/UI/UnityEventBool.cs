/*
 * A concrete, serializable UnityEvent that carries one bool argument.
 */
using UnityEngine.Events;

namespace Studio2.Scripts.SceneView.UI
{
    [System.Serializable]
    public class UnityEventBool : UnityEvent<bool>
    {
    }
}
