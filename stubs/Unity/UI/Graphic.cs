// Stands in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage): they hold colour,
// sprite or texture and material, and draw nothing. Adding one gives the object a RectTransform.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        internal bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>Nothing animates on screen: the colour is set at once (without its alpha unless useAlpha).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
