using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI
{
    /// <summary>
    /// <c>UIBehaviour</c> that invokes an event when <c>RectTransform</c> dimensions have changed.
    /// </summary>
    public class UIBehaviourWithEvent : UIBehaviour
    {
        public event System.EventHandler onRectTransformChanged;

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Listeners run after base handling. The event carries no size data, so listeners must
            // read the RectTransform themselves.
            onRectTransformChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
