/*
 * Watches a UI element's rect and reports size changes. Start caches the RectTransform and its
 * rect. Each LateUpdate compares the live rect against that cached rect, and on a change it
 * updates currentSize and then calls OnResizeMyTransform, the OnResize event and
 * OnLateResizeMyTransform, in that order. The mouse helpers convert the pointer into the element's
 * local X.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    [RequireComponent(typeof(RectTransform))]
    public class StudioUIBehavior : MonoBehaviour
    {
        public delegate void OnStudioUIBehaviorEvent();

        public delegate void OnStudioUIBehaviorPointerEvent(PointerEventData eventData);

        public delegate void OnStudioUIBehaviorSizeEvent(Rect prevSize, Rect currSize);

        [HideInInspector]
        public Rect currentSize;
        [HideInInspector]
        public RectTransform myRectTransform;

        public event OnStudioUIBehaviorSizeEvent OnResize;

        protected virtual void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
        }

        protected virtual void OnLateResizeMyTransform(Rect prevSize, Rect currSize)
        {
        }

        protected virtual void Start()
        {
            myRectTransform = UnityHelper.GetRectTransform(this);
            currentSize = myRectTransform.rect;
        }

        protected void LateUpdate()
        {
            if (!HasUISizeChanged())
                return;
            Rect prevSize = currentSize;
            // currentSize is updated before the hooks run, so overrides read it as the new size.
            currentSize = myRectTransform.rect;
            OnResizeMyTransform(prevSize, currentSize);
            if (OnResize != null)
                OnResize(prevSize, myRectTransform.rect);
            OnLateResizeMyTransform(prevSize, currentSize);
        }

        private bool HasUISizeChanged()
        {
            // Width changes count only while both dimensions are non-zero, so a width that drops
            // to 0 with the same height is ignored; any height change counts.
            if (myRectTransform.rect.width != 0.0 && myRectTransform.rect.height != 0.0 && (currentSize.width != myRectTransform.rect.width))
                return true;
            return currentSize.height != myRectTransform.rect.height;
        }

        protected float GetMouseX()
        {
            Canvas canvas = myRectTransform.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for the screen-to-local conversion, while other
            // render modes use the canvas's world camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myRectTransform, Input.mousePosition, cam, out localPoint);
            // Measured from the rect's left edge, so the left border gives 0 whatever the pivot.
            return localPoint.x - myRectTransform.rect.xMin;
        }

        protected float GetMouseXPercentage()
        {
            // Fraction of the last recorded width: a point 50 pixels into a 200-wide rect gives
            // 0.25.
            return GetMouseX() / currentSize.width;
        }
    }
}
