/*
 * Drag handle that resizes a target RectTransform. OnBeginDrag records the mouse position and the
 * panel size, each OnDrag turns the mouse movement since then into a size change, and OnEndDrag
 * ends the drag; the start and end UnityEvents fire around it. _resizeRight and _resizeBottom
 * choose which edges move, and LateUpdate sets the matching grab cursor while the handle is
 * hovered or dragged. Start records the original size for ResetToOriginalSize and the
 * width-to-height ratio used when keeping the aspect.
 */
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalvorix.Smartsuit.Studio
{
    public class ResizeAblePanel : Selectable, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        [SerializeField] private UnityEvent _onStartResize;
        [SerializeField] private UnityEvent _onEndResize;
        [SerializeField] private bool _resizeRight;
        [SerializeField] private bool _resizeBottom;
        [SerializeField] private RectTransform _panel;
        /// <summary>
        /// Per-axis limits used to clamp the new size in OnDrag.
        /// </summary>
        [SerializeField] private Vector2 _minSize = Vector2.zero;
        [SerializeField] private Vector2 _maxSize = new Vector2(10000f, 10000f);
        [SerializeField] private bool _maintainAspect;
        private float _widthHeightAspect = 1f;
        private bool _hovering;
        private bool _dragging;

        private Vector2 _startDragPosition;
        private Vector2 _startDragSize;

        private Vector2 _originalSize;

        private void Start()
        {
            base.Start();
            _widthHeightAspect = _panel.rect.width / _panel.rect.height;
            _originalSize = _panel.sizeDelta;
        }
        
        public void ResetToOriginalSize()
        {
            _panel.sizeDelta = _originalSize;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Uses the raw screen mouse position rather than eventData, the same source OnDrag
            // measures from.
            _startDragPosition = Input.mousePosition;
            _startDragSize = _panel.sizeDelta;
            _dragging = true;

            _onStartResize.Invoke();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;

            _onEndResize.Invoke();
        }

        private void LateUpdate()
        {
            // Runs every frame during a drag, so the cursor stays set even after the pointer
            // leaves the handle.
            if (_hovering || _dragging)
                UpdateCursor();
        }

        /// <summary>
        /// Editor defaults: invisible when normal or disabled, white when highlighted, partly
        /// transparent when pressed.
        /// </summary>
        protected void Reset()
        {
            colors = new ColorBlock
            {
                normalColor = new Color(1, 1, 1, 0),
                disabledColor = new Color(1, 1, 1, 0),
                highlightedColor = Color.white,
                pressedColor = new Color(1, 1, 1, 0.66f),
                colorMultiplier = 1f,
                fadeDuration = .1f
            };
        }

        public void OnDrag(PointerEventData eventData)
        {
            var delta = Vector2.zero;

            var diff = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - _startDragPosition;
            // Screen pixels are divided by the UI scale so the change is in canvas units; at scale
            // 2, a 100-pixel drag adds 50.
            diff /= UIScaler.instance.scaleFactor.Value;

            if (_resizeRight)
                delta += new Vector2(diff.x, 0);
            // Screen y grows upward, so dragging down gives a negative diff.y, which is negated
            // here to grow the height.
            if (_resizeBottom)
                delta += new Vector2(0, -diff.y);

            if (_maintainAspect)
            {
                // The axis with the larger change drives, and the other is derived from the ratio;
                // with ratio 2 and delta (40, 10) the result is (40, 20). On a tie, y drives.
                var magnitudeDelta = Mathf.Abs(delta.x) > Mathf.Abs(delta.y) ? 0 : 1;
                switch (magnitudeDelta)
                {
                    case 0:
                        delta.y = delta.x / _widthHeightAspect;
                        break;
                    case 1:
                        delta.x = delta.y * _widthHeightAspect;
                        break;
                }
            }

            if (delta == Vector2.zero)
                return;

            // Built from the size at drag start, not the current size, so repeated OnDrag calls do
            // not add up.
            var newSize = _startDragSize + delta;

            newSize.x = Mathf.Clamp(newSize.x, _minSize.x, _maxSize.x);
            // Clamping happens after the aspect step, so reaching a limit on one axis can change
            // the ratio.
            newSize.y = Mathf.Clamp(newSize.y, _minSize.y, _maxSize.y);

            _panel.sizeDelta = newSize;
        }

        private void UpdateCursor()
        {
            // Both edges give the diagonal cursor; with neither edge set, no cursor is set.
            if (_resizeBottom && _resizeRight)
                MouseManager.I.SetDiagonalTopBottomGrab();
            else
            {
                if (_resizeBottom)
                    MouseManager.I.SetVerticalGrab();
                else if (_resizeRight)
                    MouseManager.I.SetHorizontalGrab();
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            _hovering = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            _hovering = false;
        }
    }
}
