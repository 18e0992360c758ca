/*
 * Places its canvas in one of five layers and, while it is enabled, keeps it registered with
 * UICanvasOrderController, which sets its sorting order through ApplyCanvasOrder.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
    /// <summary>A canvas in one of the order layers; UICanvasOrderController sorts the canvases layer by layer.</summary>
    [RequireComponent(typeof(Canvas))]
    public class StudioCanvas : MonoBehaviour
    {
        public enum CanvasPlacement
        {
            BACK,
            MIDDLE_BACK,
            MIDDLE,
            MIDDLE_FRONT,
            FRONT
        }

        public CanvasPlacement thisCanvasPlacement = CanvasPlacement.MIDDLE;

        private Canvas _canvas;

        /// <summary>
        /// Fetches the Canvas once and caches it, so it can be used before OnEnable runs.
        /// </summary>
        public Canvas GetCanvas() => _canvas != null ? _canvas : _canvas = GetComponent<Canvas>();

        public void ApplyCanvasOrder(int order)
        {
            GetCanvas().sortingOrder = order;
        }

        public int GetThisCanvasOrder() => GetCanvas().sortingOrder;

        private void OnEnable()
        {
            // Without a controller instance this enable registers nothing.
            if (UICanvasOrderController.I != null) UICanvasOrderController.I.AddCanvas(this);
        }

        private void OnDisable()
        {
            if (UICanvasOrderController.I != null) UICanvasOrderController.I.RemoveCanvas(this);
        }
    }
}
