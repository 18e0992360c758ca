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

        public event StudioUIBehavior.OnStudioUIBehaviorSizeEvent OnResize;

        protected virtual void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
        }

        protected virtual void OnLateResizeMyTransform(Rect prevSize, Rect currSize)
        {
        }

        protected virtual void Start()
        {
            this.myRectTransform = UnityHelper.GetRectTransform(this);
            this.currentSize = this.myRectTransform.rect;
        }

        protected void LateUpdate()
        {
            if (!this.HasUISizeChanged())
                return;
            Rect currentSize = this.currentSize;
            this.currentSize = this.myRectTransform.rect;
            this.OnResizeMyTransform(currentSize, this.currentSize);
            if (this.OnResize != null)
                this.OnResize(currentSize, this.myRectTransform.rect);
            this.OnLateResizeMyTransform(currentSize, this.currentSize);
        }

        private bool HasUISizeChanged()
        {
            if (this.myRectTransform.rect.width != 0.0 && this.myRectTransform.rect.height != 0.0 && (currentSize.width != this.myRectTransform.rect.width))
                return true;
            return currentSize.height != this.myRectTransform.rect.height;
        }

        protected float GetMouseX()
        {
            Canvas canvas = this.myRectTransform.GetComponentInParent<Canvas>();
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.myRectTransform, Input.mousePosition, cam, out localPoint);
            return localPoint.x - this.myRectTransform.rect.xMin;
        }

        protected float GetMouseXPercentage()
        {
            return this.GetMouseX() / this.currentSize.width;
        }
    }
}
