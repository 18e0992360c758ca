// Stands in for UnityEngine.RectTransform: a UI rectangle laid out against its parent's rectangle by
// anchors, pivot and size; a change of size tells the object's behaviours (OnRectTransformDimensionsChange).

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100, 100), pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => anchorMinValue; set => Keep(() => anchorMinValue = value); }
        public Vector2 anchorMax { get => anchorMaxValue; set => Keep(() => anchorMaxValue = value); }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => Keep(() => sizeDeltaValue = value); }
        public Vector2 pivot { get => pivotValue; set => Keep(() => pivotValue = value); }

        Rect ParentRect => (parent as RectTransform)?.rect ?? Rect.zero;
        Vector2 Size => ParentRect.size * (anchorMaxValue - anchorMinValue) + sizeDeltaValue;
        public Rect rect { get { var s = Size; return new Rect(-pivotValue.x * s.x, -pivotValue.y * s.y, s.x, s.y); } }

        Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                var a = anchorMinValue + (anchorMaxValue - anchorMinValue) * pivotValue;
                return p.position + p.size * a;
            }
        }
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var v = value + AnchorReference; localPosition = new Vector3(v.x, v.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDeltaValue * pivotValue;
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * (Vector2.one - pivotValue); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDeltaValue * (Vector2.one - pivotValue);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * pivotValue; }
        }

        /// <summary>Sizes the rect along one axis to the given size, keeping its anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            float value = size - ParentRect.size[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDelta = axis == Axis.Horizontal ? new Vector2(value, sizeDeltaValue.y) : new Vector2(sizeDeltaValue.x, value);
        }

        /// <summary>
        /// There is no length check here, so an array shorter than four throws. Unity instead logs
        /// an error and returns, leaving the array untouched.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = World(r.xMin, r.yMin); corners[1] = World(r.xMin, r.yMax);
            corners[2] = World(r.xMax, r.yMax); corners[3] = World(r.xMax, r.yMin);
        }
        Vector3 World(float x, float y)
        {
            var s = lossyScale;
            return position + rotation * new Vector3(x * s.x, y * s.y, 0);
        }

        /// <summary>Applies a change keeping the anchored position, then tells the subtree if the size moved.</summary>
        void Keep(System.Action change)
        {
            var (before, at) = (rect.size, anchoredPosition);
            change();
            anchoredPosition = at;
            if (rect.size != before) SizeChanged();
        }
        void SizeChanged()
        {
            foreach (var c in gameObject.components.ToArray())
                if (c is MonoBehaviour && c.awoken) c.Send("OnRectTransformDimensionsChange");
            foreach (var child in children.ToArray())
                if (child is RectTransform rt) rt.SizeChanged();
        }

    }
}
