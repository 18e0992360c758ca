/*
 * Keeps a visible window, from min to max within 0 to 1, over horizontally scrolled content,
 * driven by a scrollbar, two handle sliders and zoom calls. Every public entry point first adjusts
 * the two handle positions. UpdateScrollRectView then derives the zoom level (max minus min), the
 * content width (viewport width divided by zoom) and the scroll position, applies them to every
 * horizontal ScrollRect, raises both events and moves the sliders without notifying them. Init
 * resets the window to the full range.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI
{
    public class ScrollBarZoomHandlesController : MonoBehaviour
    {
        private const float HANDLE_MIN_VALUE = 0f;
        private const float HANDLE_MAX_VALUE = 1f;
        
        public float MinZoomLevelPercentage { get; private set; } = MIN_ZOOM_LEVEL;
        public float MaxZoomLevelPercentage { get; private set; } = 1f; 
        /// <summary>
        /// The fraction of the content that is visible: 1 shows everything and 0.25 shows a
        /// quarter. It is recomputed in RefreshVars and also set from the scrollbar size.
        /// </summary>
        public float ZoomLevelPercentage { get; private set; }

        private float _maxHandlePosNormalized = 1f;

        public EventHandler<float> onContentWidthChanged;
        public EventHandler<float> onScrollRectPositionChanged;
        
        /// <summary>
        /// The viewport width of the first entry is used for all of them, so the array needs at
        /// least one element.
        /// </summary>
        [SerializeField] private ScrollRect[] scrollRectsHorizontal;
        [SerializeField] private Scrollbar scrollBar;
        [SerializeField] private Slider minSlider;
        [SerializeField] private Slider maxSlider;

        private float _maxWidth;
        private float _viewportWidth;
        private float _minHandlePosNormalized;
        
        private const float MIN_ZOOM_LEVEL = 0.01f;
        
        public void Init()
        {
            _minHandlePosNormalized = HANDLE_MIN_VALUE;
            _maxHandlePosNormalized = HANDLE_MAX_VALUE;
            scrollBar.size = 1f;
            // With the scrollbar size at 1, position 0 maps to a centre of 0.5, which sets the
            // window to 0 to 1 and refreshes the view.
            HandleScrollBarMoved(0f);
        }

        private float CalculateNewMin(float pos)
        {
            return Mathf.Max(pos, HANDLE_MIN_VALUE);
        }
        
        /// <summary>
        /// The window must be strictly wider than 0.01. For example, max 0.5 with min 0.495 is
        /// rejected.
        /// </summary>
        private bool EvaluateNewMin(float newMin, float newMax)
        {
            return newMin < newMax - MIN_ZOOM_LEVEL;
        }

        /// <summary>
        /// A rejected move leaves min unchanged, but the view is still refreshed, so the slider
        /// snaps back to the stored value.
        /// </summary>
        public void SetMinHandle(float pos)
        {
            var newMin = CalculateNewMin(pos);
            if (EvaluateNewMin(newMin, _maxHandlePosNormalized))
            {
                _minHandlePosNormalized = newMin;
            }
            UpdateScrollRectView();
        }
        
        /// <summary>
        /// The silent setters skip the refresh. Their callers run UpdateScrollRectView afterwards.
        /// </summary>
        private void SetMinHandleSilent(float val)
        {
            _minHandlePosNormalized = val;
        }

        private float CalculateNewMax(float pos)
        {
            return Mathf.Min(pos, HANDLE_MAX_VALUE);
        }
        
        private bool EvaluateNewMax(float newMax, float newMin)
        {
            return newMax > newMin + MIN_ZOOM_LEVEL;
        }

        public void SetMaxHandle(float pos)
        {
            var newMax = CalculateNewMax(pos);
            if (EvaluateNewMax(newMax, _minHandlePosNormalized))
            {
                _maxHandlePosNormalized = newMax;
            }
            UpdateScrollRectView();
        }

        private void SetMaxHandleSilent(float val)
        {
            _maxHandlePosNormalized = val;
        }

        /// <summary>
        /// Only the outer sides are clamped: min to at least 0 and max to at most 1, so (-0.1, 0.4)
        /// becomes (0, 0.4). The two width checks are the same inequality, so both values are
        /// applied or neither is.
        /// </summary>
        private void CheckAndSetNewMinMax(float inputMin, float inputMax)
        {
            var newMin = CalculateNewMin(inputMin);
            var newMax = CalculateNewMax(inputMax);

            if (EvaluateNewMin(newMin, newMax))
            {
                SetMinHandleSilent(newMin);
            }
            
            if (EvaluateNewMax(newMax, newMin))
            {
                SetMaxHandleSilent(newMax);
            }
        }

        /// <summary>
        /// Centres a window of the current zoom width on pos, and pins it to an end if it would
        /// spill over. With zoom 0.2 and pos 0.05, newMin is -0.05, so the window becomes 0 to 0.2.
        /// </summary>
        private void SetBarHandle(float pos)
        {
            var newMin = pos - (ZoomLevelPercentage / 2);
            var newMax = pos + (ZoomLevelPercentage / 2);

            if (newMin >= HANDLE_MIN_VALUE && newMax <= HANDLE_MAX_VALUE)
            {
                CheckAndSetNewMinMax(newMin, newMax);
            }
            else if (newMin < HANDLE_MIN_VALUE)
            {
                CheckAndSetNewMinMax(HANDLE_MIN_VALUE, ZoomLevelPercentage);
            }
            else if (newMax > HANDLE_MAX_VALUE)
            {
                CheckAndSetNewMinMax(HANDLE_MAX_VALUE - ZoomLevelPercentage, HANDLE_MAX_VALUE);
            }

            UpdateScrollRectView();
        }

        /// <summary>
        /// Maps the scrollbar value to the window centre as pos * (1 - size) + size / 2. With size
        /// 0.2, pos 0 gives 0.1, pos 0.5 gives 0.5 and pos 1 gives 0.9. NaN values are ignored.
        /// </summary>
        public void HandleScrollBarMoved(float pos)
        {
            if (float.IsNaN(pos)) 
                return;

            ZoomLevelPercentage = scrollBar.size;
            var newPos = pos * (HANDLE_MAX_VALUE - scrollBar.size);
            newPos = newPos + scrollBar.size / 2;

            SetBarHandle(newPos);
        }

        /// <summary>
        /// Zoom must be updated before the maximum width, because CalculateMaxWidth divides by it.
        /// </summary>
        private void RefreshVars()
        {
            _viewportWidth = scrollRectsHorizontal[0].viewport.rect.width;
            ZoomLevelPercentage = CalculatePercentageVisible();
            _maxWidth = CalculateMaxWidth();
        }
        
        private void UpdateScrollRectView()
        {
            if (float.IsNaN(scrollBar.value)) 
                return;
            
            RefreshVars();

            foreach (var scrollRect in scrollRectsHorizontal)
            {
                // Only the width changes. With an 800-unit viewport and zoom 0.25, the content
                // becomes 3200 wide.
                var rect = scrollRect.content.rect;
                scrollRect.content.sizeDelta = new Vector2(_maxWidth, rect.height);
            }
          
            float relativeScroll;
            // Maps the window's left edge to a normalized scroll position as min / (1 - zoom). For
            // example, min 0.3 with zoom 0.25 gives 0.4, and min = 1 - zoom gives 1. At full zoom
            // the divisor would be 0, so the position is fixed at 1.
            if (ZoomLevelPercentage < HANDLE_MAX_VALUE)
            {
                relativeScroll = _minHandlePosNormalized * (1 / (HANDLE_MAX_VALUE - ZoomLevelPercentage));
            }
            else
            {
                relativeScroll = HANDLE_MAX_VALUE;
            }

            foreach(var scrollRect in scrollRectsHorizontal)
            {
                scrollRect.horizontalNormalizedPosition = relativeScroll;
            }
            
            onContentWidthChanged?.Invoke(this, _maxWidth);
            onScrollRectPositionChanged?.Invoke(this, relativeScroll);

            SetSliderPositions();
        }

        private void SetSliderPositions()
        {
            minSlider.SetValueWithoutNotify(_minHandlePosNormalized);
            maxSlider.SetValueWithoutNotify(_maxHandlePosNormalized);
        }

        /// <summary>
        /// Rebuilds the window from the current scrollbar value, and RefreshVars rereads the
        /// viewport width, so a changed viewport is picked up.
        /// </summary>
        public void RefreshTimelineThroughScrollbar()
        {
            HandleScrollBarMoved(scrollBar.value);
            UpdateScrollRectView();
        }

        /// <summary>
        /// The equality test uses the unclamped target. The clamped target is then turned into a
        /// delta, so going from 0.5 to 0.3 passes -0.2.
        /// </summary>
        public void SetZoomLevel(float newZoomLevelPercentage)
        {
            // Check if they're the same, to avoid floating point errors
            if (Mathf.Approximately(ZoomLevelPercentage, newZoomLevelPercentage))
            {
                return;
            }
            
            newZoomLevelPercentage = Mathf.Clamp(newZoomLevelPercentage, MIN_ZOOM_LEVEL, HANDLE_MAX_VALUE);
            
            SetZoomLevelFromDelta(newZoomLevelPercentage - ZoomLevelPercentage);
        }

        /// <summary>
        /// A negative delta narrows the window; a positive one widens it. With a negative delta, or
        /// when min is above 0 and max below 1, both handles move by half: (0.2, 0.6) with -0.1
        /// gives (0.25, 0.55). If only min is above 0, min moves by the whole delta: (0.7, 1) with
        /// 0.05 gives (0.65, 1). If only max is below 1, max moves instead. A positive delta on the
        /// full window changes nothing.
        /// </summary>
        public void SetZoomLevelFromDelta(float zoomDelta)
        {
            bool isZoomOut = zoomDelta < 0;
            bool isMinHandleAtZero = _minHandlePosNormalized > HANDLE_MIN_VALUE;
            bool isMaxHandleAtOne = _maxHandlePosNormalized < HANDLE_MAX_VALUE;
            
            if (isZoomOut || (isMinHandleAtZero && isMaxHandleAtOne)) // Zoom out. Base case. Always does zoom out at the center.
            {                                                         // Case when the user tried to zoom in but both handles are moved inward => move both. Keeps the zoom at the center.
                var zoomDeltaHalf = zoomDelta / 2;
                
                CheckAndSetNewMinMax(_minHandlePosNormalized - zoomDeltaHalf, _maxHandlePosNormalized + zoomDeltaHalf);
            }
            else if (isMinHandleAtZero) // Max handle can't move any further => move minHandle instead
            {
                CheckAndSetNewMinMax(_minHandlePosNormalized - zoomDelta, HANDLE_MAX_VALUE);
            }
            else if (isMaxHandleAtOne) // Min handle can't move any further => move maxHandle instead
            {
                CheckAndSetNewMinMax(HANDLE_MIN_VALUE, _maxHandlePosNormalized + zoomDelta);
            }
            
            UpdateScrollRectView();
        }

        /// <summary>
        /// Five percent of the full range per call.
        /// </summary>
        private const float ZOOM_STEP = 0.05f;
        
        // A negative delta narrows the visible part (see SetZoomLevelFromDelta), which is zooming in
        public void ZoomIn()
        {
            SetZoomLevelFromDelta(-ZOOM_STEP);
        }

        public void ZoomOut()
        {
            SetZoomLevelFromDelta(ZOOM_STEP);
        }

        /// <summary>
        /// Zooming in is possible while more than 0.01 of the content is visible, and zooming out
        /// while less than all of it is visible.
        /// </summary>
        public bool CanZoomIn()
        {
            return ZoomLevelPercentage > MinZoomLevelPercentage;
        }
        public bool CanZoomOut()
        {
            return ZoomLevelPercentage < MaxZoomLevelPercentage;
        }
        
        /// <summary>
        /// Calculates the maxWidth based on visual portion
        /// </summary>
        private float CalculateMaxWidth()
        {
            return _viewportWidth / ZoomLevelPercentage;
        }

        /// <summary>
        /// Calculates the percentage of which is in display based on minSlider & maxSlider Values
        /// </summary>
        private float CalculatePercentageVisible()
        {
            // For example, handles at 0.3 and 0.55 give 0.25.
            return _maxHandlePosNormalized - _minHandlePosNormalized;
        }
    }
}
