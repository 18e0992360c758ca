// Stands in for UnityEngine.RectTransformUtility: screen points to a rect's local space. Canvases here are
// screen-space overlays, so a screen point is a world point of the UI.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rect's local space; false when there is no rect.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
                return false;
            Vector3 offset = Quaternion.Inverse(rect.rotation) * (new Vector3(screenPoint.x, screenPoint.y, 0f) - rect.position);
            Vector3 scale = rect.lossyScale;
            localPoint = new Vector2(scale.x == 0f ? 0f : offset.x / scale.x, scale.y == 0f ? 0f : offset.y / scale.y);
            return true;
        }
    }
}
