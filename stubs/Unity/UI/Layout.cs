// Stands in for UnityEngine.UI's layout (RectOffset, LayoutElement, LayoutGroup, the horizontal, vertical
// and grid groups, LayoutRebuilder): a group places its active children from the top-left inside its
// padding; groups marked dirty are laid out at the end of the frame, or at once on ForceRebuildLayoutImmediate;
// LayoutUtility reads the preferred sizes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        internal int horizontal => left + right;
        internal int vertical => top + bottom;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        internal static readonly HashSet<LayoutGroup> dirty = new HashSet<LayoutGroup>();
        readonly float[] min = new float[2], preferred = new float[2], flexible = new float[2];

        public RectOffset padding { get; set; } = new RectOffset();
        protected RectTransform rectTransform => (RectTransform)transform;
        protected List<RectTransform> rectChildren { get; } = new List<RectTransform>();

        public float minWidth => min[0];
        public float minHeight => min[1];
        public float preferredWidth => preferred[0];
        public float preferredHeight => preferred[1];

        /// <summary>
        /// Adding or removing children does not mark the group dirty here, unlike Unity's
        /// LayoutGroup, which does so in OnTransformChildrenChanged.
        /// </summary>
        protected override void OnEnable() => SetDirty();
        protected override void OnRectTransformDimensionsChange() => SetDirty();
        protected void SetDirty() => dirty.Add(this);

        void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            foreach (Transform child in rectTransform)
                if (child is RectTransform rt && child.gameObject.activeInHierarchy)
                    rectChildren.Add(rt);
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
            => (min[axis], preferred[axis], flexible[axis]) = (totalMin, totalPreferred, totalFlexible);

        /// <summary>Places the child at pos (from the left, or down from the top) keeping its size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, rect.rect.size[axis]);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
            var sd = rect.sizeDelta; if (axis == 0) sd.x = size; else sd.y = size; rect.sizeDelta = sd;
            var ap = rect.anchoredPosition;
            if (axis == 0) ap.x = pos + size * rect.pivot.x; else ap.y = -pos - size * (1 - rect.pivot.y);
            rect.anchoredPosition = ap;
        }

        protected static float PreferredSize(RectTransform child, int axis)
        {
            var e = child.GetComponent<LayoutElement>();
            // Only preferred sizes are read here; a LayoutElement's min and flexible sizes are
            // ignored, unlike Unity, which weighs all three.
            var p = e == null ? -1 : axis == 0 ? e.preferredWidth : e.preferredHeight;
            return p >= 0 ? p : child.rect.size[axis];
        }

        internal void Rebuild()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
            dirty.Remove(this);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        internal abstract int Axis { get; }

        public override void CalculateLayoutInputVertical()
        {
            for (int axis = 0; axis < 2; axis++)
            {
                var sizes = rectChildren.Select(c => PreferredSize(c, axis)).ToList();
                float pad = axis == 0 ? padding.horizontal : padding.vertical;
                float total = axis == Axis ? sizes.Sum() + spacing * Math.Max(0, sizes.Count - 1) : sizes.DefaultIfEmpty(0).Max();
                SetLayoutInputForAxis(total + pad, total + pad, 0, axis);
            }
        }
        public override void SetLayoutHorizontal() => Place(0);
        public override void SetLayoutVertical() => Place(1);

        void Place(int axis)
        {
            float pos = axis == 0 ? padding.left : padding.top;
            foreach (var child in rectChildren)
            {
                var size = PreferredSize(child, axis);
                SetChildAlongAxis(child, axis, pos, size);
                if (axis == Axis) pos += size + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int Axis => 0; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int Axis => 1; }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }

        int Columns => Math.Max(1, (int)((rectTransform.rect.width - padding.horizontal + spacing.x) / (cellSize.x + spacing.x)));

        /// <summary>
        /// Only the vertical input is set, so a grid's minWidth and preferredWidth stay 0 here,
        /// unlike Unity, which derives them from the column count.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            int rows = (rectChildren.Count + Columns - 1) / Columns;
            float h = padding.vertical + rows * cellSize.y + Math.Max(0, rows - 1) * spacing.y;
            SetLayoutInputForAxis(h, h, 0, 1);
        }
        public override void SetLayoutHorizontal()
        {
            for (int i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 0, padding.left + i % Columns * (cellSize.x + spacing.x), cellSize.x);
        }
        public override void SetLayoutVertical()
        {
            for (int i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 1, padding.top + i / Columns * (cellSize.y + spacing.y), cellSize.y);
        }
    }

    public static class LayoutUtility
    {
        /// <summary>A layout group's preferred width, else its LayoutElement's, else the rect's own width.</summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            // A layout group's value wins outright here, while Unity's LayoutUtility takes the
            // largest value by priority over every layout element on the object.
            if (rect.GetComponent<LayoutGroup>() is LayoutGroup g) return g.preferredWidth;
            var e = rect.GetComponent<LayoutElement>();
            return e != null && e.preferredWidth >= 0 ? e.preferredWidth : rect.rect.width;
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out every group under rect now, the innermost first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform rect)
        {
            foreach (var g in rect.GetComponentsInChildren<LayoutGroup>().Reverse()) g.Rebuild();
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            for (Transform t = rect; t != null; t = t.parent)
                if (t.GetComponent<LayoutGroup>() is LayoutGroup g) LayoutGroup.dirty.Add(g);
        }

        internal static void RebuildDirty()
        {
            foreach (var g in LayoutGroup.dirty.ToList()) if (g && g.isActiveAndEnabled) g.Rebuild();
            LayoutGroup.dirty.Clear();
        }
    }
}
