// Stands in for UnityEngine's Canvas, CanvasGroup and UnityEngine.UI's CanvasScaler, GraphicRaycaster, AspectRatioFitter and
// RectMask2D: they hold their settings; a CanvasGroup that is not interactable makes the controls under
// it not interactable.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1;
    }

    public class RectMask2D : UIBehaviour
    {
        /// <summary>How far the mask is inset from each edge (left, bottom, right, top).</summary>
        public Vector4 padding { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Only held here; it never reaches Canvas.scaleFactor, which Unity's CanvasScaler sets
        /// from it.
        /// </summary>
        public float scaleFactor { get; set; } = 1;
    }

    /// <summary>Marks a canvas as one the pointer's raycasts reach.</summary>
    public class GraphicRaycaster : UIBehaviour { }
}
