// Stands in for UnityEngine.UI.ScrollRect and CanvasUpdate: the content's offset inside the viewport as normalized
// positions; moving it (or scrolling over it) fires onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { PostLayout = 2 }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        Scrollbar verticalScrollbarField;
        /// <summary>The vertical scrollbar; its size is the share of the content the viewport shows.</summary>
        public Scrollbar verticalScrollbar
        {
            get
            {
                if (verticalScrollbarField != null && content != null)
                    verticalScrollbarField.size = content.rect.height <= 0 ? 1 : View.rect.height / content.rect.height;
                return verticalScrollbarField;
            }
            set => verticalScrollbarField = value;
        }

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;
        float Hidden(int axis) => Math.Max(0, content.rect.size[axis] - View.rect.size[axis]);

        Vector2 normalizedPosition => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
        public float horizontalNormalizedPosition
        {
            get => Hidden(0) <= 0 ? 0 : Mathf.Clamp01(-content.anchoredPosition.x / Hidden(0));
            set => Move(0, -Mathf.Clamp01(value) * Hidden(0));
        }
        public float verticalNormalizedPosition
        {
            get => Hidden(1) <= 0 ? 0 : Mathf.Clamp01(1 - content.anchoredPosition.y / Hidden(1));
            set => Move(1, (1 - Mathf.Clamp01(value)) * Hidden(1));
        }

        void Move(int axis, float to)
        {
            var p = content.anchoredPosition;
            if (axis == 0) p.x = to; else p.y = to;
            if (p == content.anchoredPosition) return;
            content.anchoredPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            Move(1, Mathf.Clamp(content.anchoredPosition.y - data.scrollDelta.y, 0, Hidden(1)));
        }

        /// <summary>After layout, the content is brought back within the range it can scroll over.</summary>
        public virtual void Rebuild(CanvasUpdate executing)
        {
            if (executing == CanvasUpdate.PostLayout) LateUpdate();
        }

        /// <summary>Marks the layout around the scroll rect for a rebuild at the end of the frame.</summary>
        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
        }

        /// <summary>Keeps the content within the range it can scroll over.</summary>
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            var p = content.anchoredPosition;
            var kept = new Vector2(Mathf.Clamp(p.x, -Hidden(0), 0), Mathf.Clamp(p.y, 0, Hidden(1)));
            if (kept != p) { content.anchoredPosition = kept; onValueChanged.Invoke(normalizedPosition); }
        }
    }
}
