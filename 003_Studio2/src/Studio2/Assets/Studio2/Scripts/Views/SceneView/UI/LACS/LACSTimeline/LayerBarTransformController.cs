/*
 * Moves and resizes one timeline bar's RectTransform in response to a drag component and two
 * resize handles. It keeps horizontal changes inside a pixel range and above a minimum width, and
 * reports the bar's start and end pixels through drag and resize events. Awake subscribes to the
 * three components and OnDestroy removes the same handlers. Both handles share one set of
 * handlers, and each handle's ResizeType decides which edge moves. The setters only store flags,
 * limits and scale that the handlers read on later events, while UpdateRectTransform places the
 * bar directly. All horizontal math treats anchoredPosition.x as the bar's left edge and
 * sizeDelta.x as its width.
 */
using System;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using Studio2.Scripts.UI.ColorManagement;
using Entities.Helper;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LayerBarTransformController : SerializedPropertyBase
    {
        [SerializeField] protected RectTransform barRectTransform;
        [SerializeField] protected TimelineBarRectDragableObject timelineBarRectDragableObject;
        [SerializeField] protected TimelineBarRectResizeHandlerBase leftResizeHandlerBase;
        [SerializeField] protected TimelineBarRectResizeHandlerBase rightResizeHandlerBase;

        public Color ForegroundColor { get; private set; }
        public bool IsExpanded { get; private set; }
        public bool IsTrimmedFromLeft { get; private set; }
        public bool IsTrimmedFromRight { get; private set; }

        /// <summary>
        /// Filled by CalculateBarStartingAndEndingPixels as anchored x and anchored x plus width;
        /// resize events read them right after recomputing.
        /// </summary>
        protected float BarStartingPixel;
        protected float BarEndingPixel;
        /// <summary>
        /// Horizontal pixel bounds, x being the lowest and y the highest allowed position, used by
        /// limited drags and by resizes. At the default (0,0), every limited drag of a bar with
        /// positive width is rejected.
        /// </summary>
        protected Vector2 MaxRange = Vector2.zero;

        /// <summary>
        /// Pointer deltas are divided by this before they are applied, so with scale 2 a 30-pixel
        /// movement changes the bar by 15.
        /// </summary>
        private float _uiScale = 1f;
        private bool _isMovingEnabled = true;
        private bool _isResizingEnabled = true;
        private bool _isResizingToTheLeftEnabled = true;
        private bool _isResizingToTheRightEnabled = true;
        /// <summary>
        /// Smallest width a resize may leave the bar at, also used as the clamp margin at the right
        /// end of MaxRange.
        /// </summary>
        private float _minimumDistanceWidth = 27.0f;
        /// <summary>
        /// When true, horizontal drags move anchoredPosition within MaxRange instead of translating
        /// freely.
        /// </summary>
        private bool _limitDrag = false;

        public event EventHandler<Vector2> onDragStart;
        public event EventHandler<Vector2> onDragEnd;
        public event EventHandler<Vector2> onDrag;
        public event EventHandler<Vector2> onDragging;

        public event EventHandler<OnResizeEventArgs> onResizeStart;
        public event EventHandler<OnResizeEventArgs> onResizeEnd;
        public event EventHandler<Vector2> onResize;

        protected override void Awake()
        {
            base.Awake();

            // Drag-state changes from any of the three components go to one handler, which pushes
            // the state to all three so they stay in step.
            timelineBarRectDragableObject.onDragBarStart += TimelineBarRectDragableObject_onDragBarStart;
            timelineBarRectDragableObject.onDragBar += TimelineBarRectDragableObject_onDragBar;
            timelineBarRectDragableObject.onDragBarEnd += TimelineBarRectDragableObject_onDragBarEnd;
            timelineBarRectDragableObject.onDraggingChanged += TimelineBarRectDragableObject_onDraggingChanged;

            // Both handles share the start, end and resize handlers; the side or handler type
            // carried by each event tells them apart.
            leftResizeHandlerBase.onResizeBarStart += LeftResizeHandlerBase_onResizeBarStart;
            leftResizeHandlerBase.onResizeBarEnd += ResizeHandlerBase_onResizeBarEnd;
            leftResizeHandlerBase.onBarResize += ResizeHandlerBase_onBarResize;
            leftResizeHandlerBase.onDraggingChanged += TimelineBarRectDragableObject_onDraggingChanged;

            rightResizeHandlerBase.onResizeBarStart += LeftResizeHandlerBase_onResizeBarStart;
            rightResizeHandlerBase.onResizeBarEnd += ResizeHandlerBase_onResizeBarEnd;
            rightResizeHandlerBase.onBarResize += ResizeHandlerBase_onBarResize;
            rightResizeHandlerBase.onDraggingChanged += TimelineBarRectDragableObject_onDraggingChanged;
        }

        /// <summary>
        /// Removes exactly the handlers Awake added, so the components stop calling into a
        /// destroyed controller.
        /// </summary>
        public virtual void OnDestroy()
        {
            timelineBarRectDragableObject.onDragBarStart -= TimelineBarRectDragableObject_onDragBarStart;
            timelineBarRectDragableObject.onDragBar -= TimelineBarRectDragableObject_onDragBar;
            timelineBarRectDragableObject.onDragBarEnd -= TimelineBarRectDragableObject_onDragBarEnd;
            timelineBarRectDragableObject.onDraggingChanged -= TimelineBarRectDragableObject_onDraggingChanged;

            leftResizeHandlerBase.onResizeBarStart -= LeftResizeHandlerBase_onResizeBarStart;
            leftResizeHandlerBase.onResizeBarEnd -= ResizeHandlerBase_onResizeBarEnd;
            leftResizeHandlerBase.onBarResize -= ResizeHandlerBase_onBarResize;
            leftResizeHandlerBase.onDraggingChanged -= TimelineBarRectDragableObject_onDraggingChanged;

            rightResizeHandlerBase.onResizeBarStart -= LeftResizeHandlerBase_onResizeBarStart;
            rightResizeHandlerBase.onResizeBarEnd -= ResizeHandlerBase_onResizeBarEnd;
            rightResizeHandlerBase.onBarResize -= ResizeHandlerBase_onBarResize;
            rightResizeHandlerBase.onDraggingChanged -= TimelineBarRectDragableObject_onDraggingChanged;
        }

        public void setMoving(bool val)
        {
            _isMovingEnabled = val;
        }

        public void SetMinimumDistance(float val)
        {
            _minimumDistanceWidth = val;
        }

        public void SetResizing(bool left, bool right)
        {
            // Resizing stays enabled while either side is. The per-side flags then gate the
            // separate edge paths in ResizeHandlerBase_onBarResize.
            _isResizingEnabled = left || right;
            _isResizingToTheLeftEnabled = left;
            _isResizingToTheRightEnabled = right;
        }

        public void SetBarColor(StudioColorTags colorTag)
        {
            ForegroundColor = StudioColorManager.GetColor(colorTag);
            RaiseOnValueChanged();
        }

        public void UpdateUIScale(float parameter)
        {
            _uiScale = parameter;
        }

        public void UpdateIsExpanded(bool val)
        {
            IsExpanded = val; RaiseOnValueChanged();
        }
        public void UpdateUntrimmedRange(Vector2 v)
        {
            MaxRange = v;
        }

        public void SetDragLimit(bool parameter)
        {
            _limitDrag = parameter;
        }

        /// <summary>
        /// Takes a start and end pixel pair: (100, 250) gives width 150 at anchored x 100, and the
        /// height and vertical position are kept.
        /// </summary>
        public void UpdateRectTransform(Vector2 startEndPositions)
        {
            float barWidth = startEndPositions.y - startEndPositions.x;
            float barStart = startEndPositions.x;

            barRectTransform.sizeDelta = new Vector2(barWidth, barRectTransform.sizeDelta.y);
            barRectTransform.anchoredPosition = new Vector2(barStart, barRectTransform.anchoredPosition.y);
        }

        #region "Event Handlers"

        private void TimelineBarRectDragableObject_onDragBarEnd(object sender, EventArgs e)
        {
            if (_isMovingEnabled == false)
                return;

            // offsetMin.x and offsetMax.x are the bar's left and right edges relative to its
            // anchors, which is the pair every drag event reports.
            float startPixel = barRectTransform.offsetMin.x;
            float endPixel = barRectTransform.offsetMax.x;

            onDragEnd?.Invoke(this, new Vector2(startPixel, endPixel));
        }

        private void TimelineBarRectDragableObject_onDraggingChanged(object sender, bool e)
        {
            timelineBarRectDragableObject.SetDragging(e);
            leftResizeHandlerBase.UpdateDragging(e);
            rightResizeHandlerBase.UpdateDragging(e);
        }

        #region "EVENTS FOR RESIZE"

        /// <summary>
        /// Shared by both handles; the side argument decides which trim flag is set, and this class
        /// only ever sets these flags to true.
        /// </summary>
        private void LeftResizeHandlerBase_onResizeBarStart(object sender, ResizeHandlerSide e)
        {
            if (!_isResizingEnabled) return;

            if (e == ResizeHandlerSide.Left)
                IsTrimmedFromLeft = true;
            else
                IsTrimmedFromRight = true;

            // Pixels are recomputed first, so onResizeStart reports the bar as it is when the
            // gesture begins.
            CalculateBarStartingAndEndingPixels();
            onResizeStart?.Invoke(this, new OnResizeEventArgs(e, 
                new Vector2(BarStartingPixel, BarEndingPixel)));
            RaiseOnValueChanged();
        }

        private void ResizeHandlerBase_onResizeBarEnd(object sender, ResizeHandlerSide side)
        {
            if (!_isResizingEnabled) return;

            CalculateBarStartingAndEndingPixels();
            onResizeEnd?.Invoke(this, new OnResizeEventArgs(side, 
                new Vector2(BarStartingPixel, BarEndingPixel)));
        }

        #endregion

        private void TimelineBarRectDragableObject_onDragBarStart(object sender, EventArgs e)
        {
            float startPixel = barRectTransform.offsetMin.x;
            float endPixel = barRectTransform.offsetMax.x;

            onDragStart?.Invoke(this, new Vector2(startPixel, endPixel));
        }

        private void TimelineBarRectDragableObject_onDragBar(object sender, Vector2 positionDelta)
        {
            if (_isMovingEnabled == false) return;

            // The sender is the drag component, and its drag type picks which axes the delta may
            // move.
            DragType dragType = (sender as TimelineBarRectDragableObject).GetDragType();
            switch (dragType)
            {
                case DragType.Free:
                    // Free and unlimited drags use Transform.Translate with the raw delta, without
                    // dividing by _uiScale.
                    barRectTransform.transform.Translate(positionDelta.x, positionDelta.y, 0.0f);
                    break;

                case DragType.Horizontal:
                    //Horizontal drag must be clamped within the scene view otherwise, it needs to be smooth pixel shift once it hits the edge.
                    if (_limitDrag)
                    {
                        // Example: MaxRange (0, 1000), width 150, anchored x 800, delta 60 and
                        // scale 1 give 860, which is past 850, so the step is dropped and no drag
                        // events fire.
                        float calculatedPosX = barRectTransform.anchoredPosition.x + (positionDelta.x / _uiScale);
                        if (calculatedPosX < MaxRange.x || calculatedPosX > MaxRange.y - barRectTransform.sizeDelta.x)
                            return;    //  must not go beyond the bounds of the timeline bounds

                        barRectTransform.sizeDelta = new Vector2(barRectTransform.sizeDelta.x, barRectTransform.sizeDelta.y);
                        // Once the range check passes, the clamp adds a second upper bound of
                        // MaxRange.y minus the minimum width.
                        barRectTransform.anchoredPosition = new Vector2(Mathf.Clamp(calculatedPosX, MaxRange.x, MaxRange.y - _minimumDistanceWidth) , barRectTransform.anchoredPosition.y);
                    }

                    else
                        barRectTransform.transform.Translate(new Vector3(positionDelta.x, 0.0f, 0.0f));

                    break;

                case DragType.Vertical:
                    barRectTransform.transform.Translate(new Vector3(0.0f, positionDelta.y, 0.0f));
                    break;

                default:
                    break;
            }

            // onDrag receives the raw pointer delta, while onDragging receives the bar's current
            // edge positions.
            onDrag?.Invoke(this, positionDelta);
            onDragging?.Invoke(this, new Vector2(barRectTransform.offsetMin.x, barRectTransform.offsetMax.x));
        }

        public virtual void ResizeHandlerBase_onBarResize(object sender, Vector2 e)
        {
            if (!_isResizingEnabled)
                return;

            // Each index names the edge that stays fixed. Right-side types fix the left edge and
            // change only the width; left-side types fix the right edge by moving the position and
            // changing the width by opposite amounts; top and bottom work the same way for height.
            RectTransform.Edge? horizontalResizeIndex = null;
            RectTransform.Edge? verticalResizeIndex = null;

            TimelineBarRectResizeHandlerBase resizeHandler = sender as TimelineBarRectResizeHandlerBase;
            ResizeType type = resizeHandler.type;

            switch (type)
            {
                case ResizeType.TopRight:
                    horizontalResizeIndex = RectTransform.Edge.Left;
                    verticalResizeIndex = RectTransform.Edge.Bottom;
                    break;

                case ResizeType.Right:
                    horizontalResizeIndex = RectTransform.Edge.Left;
                    break;

                case ResizeType.BottomRight:
                    horizontalResizeIndex = RectTransform.Edge.Left;
                    verticalResizeIndex = RectTransform.Edge.Top;
                    break;

                case ResizeType.Bottom:
                    verticalResizeIndex = RectTransform.Edge.Top;
                    break;

                case ResizeType.BottomLeft:
                    horizontalResizeIndex = RectTransform.Edge.Right;
                    verticalResizeIndex = RectTransform.Edge.Top;
                    break;

                case ResizeType.Left:
                    horizontalResizeIndex = RectTransform.Edge.Right;
                    break;

                case ResizeType.TopLeft:
                    horizontalResizeIndex = RectTransform.Edge.Right;
                    verticalResizeIndex = RectTransform.Edge.Bottom;
                    break;

                case ResizeType.Top:
                    verticalResizeIndex = RectTransform.Edge.Bottom;
                    break;

                default:
                    // An unrecognised handle type throws instead of resizing nothing.
                    throw new ArgumentOutOfRangeException();
            }

            if (horizontalResizeIndex != null)
            {
                // Left-side handle types land here, gated by _isResizingToTheRightEnabled.
                // Example: x 200, width 100, delta 30, scale 1, minimum 27 give x 230 and width
                // 70, so the right edge stays at 300.
                if (horizontalResizeIndex == RectTransform.Edge.Right && _isResizingToTheRightEnabled)
                {
                    //calculation to move the bar towards the right side
                    float calculatedPosX = barRectTransform.anchoredPosition.x + (e.x / _uiScale);
                    // A rejected step returns before any change, so no onResize is raised for it.
                    if (calculatedPosX < MaxRange.x || calculatedPosX > MaxRange.y - _minimumDistanceWidth)
                        return;    //  must not go beyond the bounds of the timeline bounds

                    float calculatedWidth = barRectTransform.sizeDelta.x - (e.x / _uiScale);
                    // With the example above, a delta of 80 would leave width 20, below 27, so
                    // that step is dropped.
                    if (calculatedWidth < _minimumDistanceWidth)
                        return;    //  must not go below the minimum allowed bound of the bar resizing

                    // The width is capped at the full span of MaxRange.
                    calculatedWidth = Mathf.Clamp(calculatedWidth, _minimumDistanceWidth, MaxRange.y - MaxRange.x);
                
                    barRectTransform.sizeDelta = new Vector2(
                        calculatedWidth,
                        barRectTransform.sizeDelta.y);
                    barRectTransform.anchoredPosition = new Vector2(Mathf.Clamp(calculatedPosX, MaxRange.x, MaxRange.y - _minimumDistanceWidth), barRectTransform.anchoredPosition.y);
                }
                else if (horizontalResizeIndex == RectTransform.Edge.Left && _isResizingToTheLeftEnabled)
                {
                    //width calculation to extend the size of the bar to the left
                    float calculatedPosX = barRectTransform.anchoredPosition.x + barRectTransform.sizeDelta.x + (e.x / _uiScale);
                    // Here the new right edge is computed. Example: x 200, width 100, delta 50
                    // give 350, which is accepted when MaxRange.y is at least 350 and it stays at
                    // least the minimum width past x.
                    if (calculatedPosX < barRectTransform.anchoredPosition.x + _minimumDistanceWidth || calculatedPosX > MaxRange.y)
                        return;    //  must not go beyond the bounds of the timeline bounds

                    float calculatedWidth = barRectTransform.sizeDelta.x + (e.x / _uiScale);
                    calculatedWidth = Mathf.Clamp(calculatedWidth, _minimumDistanceWidth, MaxRange.y - MaxRange.x);

                    barRectTransform.sizeDelta = new Vector2(
                        calculatedWidth,
                        barRectTransform.sizeDelta.y);
                }
            }

            if (verticalResizeIndex != null)
            {
                if (verticalResizeIndex == RectTransform.Edge.Top)
                {
                    // The top edge stays fixed. The height change is offset by the pivot: with
                    // pivot y 0.5, growing from 40 to 50 moves the bar down by 5, which cancels
                    // the 5 the top would rise.
                    float calculatedHeight = Mathf.Clamp(
                        barRectTransform.sizeDelta.y - (e.y / _uiScale),
                        resizeHandler.minimumDimmensions.y,
                        resizeHandler.maximumDimmensions.y);

                    float heightAdjustment = -(calculatedHeight - barRectTransform.sizeDelta.y) * barRectTransform.pivot.y;

                    barRectTransform.sizeDelta = new Vector2(
                        barRectTransform.sizeDelta.x,
                        calculatedHeight);

                    barRectTransform.anchoredPosition += new Vector2(0.0f, heightAdjustment);
                }
                else
                {
                    // The bottom edge stays fixed: the same pivot offset is applied with the
                    // opposite sign, so growth lifts the bar by the amount the bottom would drop.
                    float calculatedHeight = Mathf.Clamp(
                        barRectTransform.sizeDelta.y + (e.y / _uiScale),
                        resizeHandler.minimumDimmensions.y,
                        resizeHandler.maximumDimmensions.y);

                    float heightAdjustment = (calculatedHeight - barRectTransform.sizeDelta.y) * barRectTransform.pivot.y;

                    barRectTransform.sizeDelta = new Vector2(
                        barRectTransform.sizeDelta.x,
                        calculatedHeight);

                    barRectTransform.anchoredPosition += new Vector2(0.0f, heightAdjustment);
                }
            }

            // Only steps that were applied reach this point, and they report the new start and end
            // pixels.
            CalculateBarStartingAndEndingPixels();
            onResize?.Invoke(this, new Vector2(BarStartingPixel, BarEndingPixel));
        }

        #endregion

        /// <summary>
        /// Public, so other code can refresh the cached start and end pixels from the current rect
        /// before reading them.
        /// </summary>
        public void CalculateBarStartingAndEndingPixels()
        {
            BarStartingPixel = barRectTransform.anchoredPosition.x;
            BarEndingPixel = barRectTransform.anchoredPosition.x + barRectTransform.sizeDelta.x;
        }
    }
}
