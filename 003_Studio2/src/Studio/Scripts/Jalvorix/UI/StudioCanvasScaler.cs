/*
 * Keeps its CanvasScaler registered with UIScaler while it is enabled, so UIScaler can push the
 * scale factor through ApplyScale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.Scripts.Jalvorix.UI
{
    /// <summary>Registers its canvas with the UIScaler, which applies the UI scale the settings choose.</summary>
    [RequireComponent(typeof(CanvasScaler))]
    public class StudioCanvasScaler : MonoBehaviour
    {
        public void ApplyScale(float scaleFactor)
        {
            GetComponent<CanvasScaler>().scaleFactor = scaleFactor;
        }

        private void OnEnable()
        {
            if (UIScaler.instance == null) return;
            UIScaler.instance.AddCanvasScaler(this);
            // Takes the current scale at once, so a canvas enabled after a scale change still
            // matches.
            ApplyScale(UIScaler.instance.GetScaleFactor());
        }

        private void OnDisable()
        {
            if (UIScaler.instance != null) UIScaler.instance.RemoveCanvasScaler(this);
        }
    }
}
