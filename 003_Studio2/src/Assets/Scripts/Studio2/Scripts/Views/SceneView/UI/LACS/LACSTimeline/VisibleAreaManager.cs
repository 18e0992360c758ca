/*
 * Drives the visible-area bar of a timeline: two bar transform controllers act as the left and
 * right resize handles, and a RectTransform shows the chosen time span. The owner pushes layout
 * through UpdateVisuals, which stores the range, pixel scale and zero offset and then lays out
 * both controllers and the bar; later drags convert pixels to time with those stored values.
 * Dragging a handle moves the start or end through SetVisibleRangeStart or SetVisibleRangeEnd,
 * which keep start at or before end and raise onRangeChanged, and releasing a handle raises
 * onCommitRange. Time maps to pixels as seconds times pixels per second plus the zero offset.
 */
using EntityTypes;
using Entities.Helper;
using System;
using UnityEngine;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class VisibleAreaManager : MonoBehaviour
    {
        [SerializeField] private VisibleAreaBarTransformController leftController;
        [SerializeField] private VisibleAreaBarTransformController rightController;

        [SerializeField] private TimelineVisibleAreaRectResizeHandler leftHandler;
        [SerializeField] private TimelineVisibleAreaRectResizeHandler rightHandler;

        [SerializeField] private RectTransform visibleAreaBarRectTransform;

        /// <summary>
        /// Pixels per second of timeline time; stays at 100 until UpdateVisuals supplies the real
        /// scale.
        /// </summary>
        private float _pixelsPerSecond = 100;
        /// <summary>
        /// Pixel position of time zero in the panel, added when mapping time to pixels and
        /// subtracted when mapping pixels back to time.
        /// </summary>
        private float _zeroPositionOffset;

        private TimeRangeLong _visibleRange = new TimeRangeLong();

        public event EventHandler<TimeRangeLong> onRangeChanged;
        public event EventHandler onCommitRange;

        /// <summary>
        /// The left controller may only resize from its left side and the right controller only
        /// from its right; neither can be moved as a whole, and both allow a minimum distance of
        /// zero.
        /// </summary>
        private void Awake()
        {
            leftController.SetResizing(left: true, right: false);
            leftController.setMoving(false);
            leftController.SetMinimumDistance(0);

            rightController.SetResizing(left: false, right: true);
            rightController.setMoving(false);
            rightController.SetMinimumDistance(0);

            leftController.onResizeDrag += LeftController_onResizeDrag;
            rightController.onResizeDrag += RightController_onResizeDrag;

            leftController.onResizeEnd += LeftController_onResizeEnd;
            rightController.onResizeEnd += RightController_onResizeEnd;
        }

        private void OnDestroy()
        {
            leftController.onResizeDrag -= LeftController_onResizeDrag;
            rightController.onResizeDrag -= RightController_onResizeDrag;

            leftController.onResizeEnd -= LeftController_onResizeEnd;
            rightController.onResizeEnd -= RightController_onResizeEnd;
        }

        #region Visible Range (Start and End Time Getter).

        /// <summary>
        /// A finished drag commits the range, even though the drag steps before it did not.
        /// </summary>
        private void LeftController_onResizeEnd(object sender, OnResizeEventArgs e)
        {
            onCommitRange?.Invoke(this, EventArgs.Empty);
        }

        private void RightController_onResizeEnd(object sender, OnResizeEventArgs e)
        {
            onCommitRange?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Turns the drag position into seconds by removing the zero offset and dividing by the
        /// scale; with offset 50 and 100 pixels per second, 350 becomes 3 seconds. The change is
        /// not committed until the drag ends.
        /// </summary>
        private void LeftController_onResizeDrag(object sender, Vector2 e)
        {
            TimeLong startTime = new TimeLong((e.y - _zeroPositionOffset) / _pixelsPerSecond);
            SetVisibleRangeStart(startTime, false);
        }

        private void RightController_onResizeDrag(object sender, Vector2 e)
        {
            TimeLong endTime = new TimeLong((e.x - _zeroPositionOffset) / _pixelsPerSecond);
            SetVisibleRangeEnd(endTime, false);
        }

        #endregion

        /// <summary>
        /// Order matters: the range, scale and offset fields are set first because every later step
        /// reads them, and the untrimmed ranges are set from the controllers' edges before the
        /// controllers are repositioned from the new range.
        /// </summary>
        public void UpdateVisuals(TimeRangeLong vr, float zeroPosOffset, float width, float height, float pixelsPerSecond)
        {
            _visibleRange = vr;

            _pixelsPerSecond = pixelsPerSecond;

            _zeroPositionOffset = zeroPosOffset;

            leftController.CalculateBarStartingAndEndingPixels();
            rightController.CalculateBarStartingAndEndingPixels();

            SetVisibleAreaContainerSize(width);

            PassMaxWidthToHandlers(width, pixelsPerSecond);

            SetVisibleAreaLeftAndRightContainerSize(vr, height, pixelsPerSecond);

            PassVisibleRangeToBarTransformControllers();

            UpdateVisibleRangeBarRectTransform();
        }

        /// <summary>
        /// A start later than the current end is lowered to the end, so with the end at 3 seconds a
        /// request for 5 gives a start of 3 and an empty range; equal start and end are allowed.
        /// </summary>
        public void SetVisibleRangeStart(TimeLong startTime, bool commitChange)
        {
            _visibleRange.SetStart(startTime < _visibleRange.end ? startTime : _visibleRange.end);

            OnVisibleRangedChanged(commitChange);
        }

        /// <summary>
        /// Mirror of SetVisibleRangeStart: an end earlier than the start is raised to the start.
        /// </summary>
        public void SetVisibleRangeEnd(TimeLong endTime, bool commitChange)
        {
            _visibleRange.SetEnd(endTime > _visibleRange.start ? endTime : _visibleRange.start);

            OnVisibleRangedChanged(commitChange);
        }

        /// <summary>
        /// Refreshes the handle labels and the bar before notifying listeners, so they see a UI
        /// that already matches the range; onRangeChanged fires on every change and onCommitRange
        /// only when asked.
        /// </summary>
        private void OnVisibleRangedChanged(bool commitChange)
        {
            PassVisibleRangeToBarTransformControllers();

            UpdateVisibleRangeBarRectTransform();

            onRangeChanged?.Invoke(this, _visibleRange);

            if (commitChange)
            {
                onCommitRange?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Visible Range UI (Methods to Update the UI based on Visible Range Values).

        /// <summary>
        /// Bar x is the start time in pixels plus the zero offset, and its width is the span in
        /// pixels, keeping the current y values; start 2 s, end 5 s, 100 pixels per second and
        /// offset 20 give x 220 and width 300.
        /// </summary>
        private void UpdateVisibleRangeBarRectTransform()
        {
            visibleAreaBarRectTransform.anchoredPosition = new Vector2
                ((_visibleRange.start.GetSeconds() * _pixelsPerSecond) + _zeroPositionOffset, visibleAreaBarRectTransform.anchoredPosition.y);

            visibleAreaBarRectTransform.sizeDelta = new Vector2
                ((_visibleRange.end.GetSeconds() - _visibleRange.start.GetSeconds()) * _pixelsPerSecond, visibleAreaBarRectTransform.sizeDelta.y);
        }

        /// <summary>
        /// Each controller's untrimmed range is bounded by the other: the right one spans from the
        /// left controller's right edge to the full width, and the left one from zero to the right
        /// controller's left edge.
        /// </summary>
        private void SetVisibleAreaContainerSize(float width)
        {
            rightController.UpdateUntrimmedRange(new Vector2(leftController.GetRightEdgeValue(), width));

            leftController.UpdateUntrimmedRange(new Vector2(0, rightController.GetLeftEdgeValue()));
        }

        /// <summary>
        /// Maps range start and end to pixels and clamps each into zero to this object's own rect
        /// width, which can differ from the width passed to UpdateVisuals; with a rect width of
        /// 800, a start at -40 pixels sets the left controller to 0 to 0, and an end at 900 sets
        /// the right controller to 800 to 800.
        /// </summary>
        private void SetVisibleAreaLeftAndRightContainerSize(TimeRangeLong visibleRange, float height, float pixelsPerSecond)
        {
            float leftControllerRightEdgeSecondValue = (visibleRange.start.GetSeconds() * pixelsPerSecond) + _zeroPositionOffset;

            float rightControllerLeftEdgeSecondValue = (visibleRange.end.GetSeconds() * pixelsPerSecond) + _zeroPositionOffset;

            float rectWidth = UnityHelper.GetRectTransform(transform).rect.width;

            if (leftControllerRightEdgeSecondValue >= 0 && leftControllerRightEdgeSecondValue <= rectWidth)
            {
                leftController.UpdateRectTransform(new Vector2(0, leftControllerRightEdgeSecondValue));
            }
            else
            {
                if (leftControllerRightEdgeSecondValue < 0)
                {
                    // OffSet is a negative number which means the time is hidden on the left (restrict to zero).
                    leftController.UpdateRectTransform(new Vector2(0, 0));
                }

                if (leftControllerRightEdgeSecondValue > rectWidth)
                {
                    // OffSet is too big, means this is hidden right (restrict to panelWidth).
                    leftController.UpdateRectTransform(new Vector2(0, rectWidth));
                }
            }

            if (rightControllerLeftEdgeSecondValue <= rectWidth && rightControllerLeftEdgeSecondValue >= 0)
            {
                rightController.UpdateRectTransform(new Vector2(rightControllerLeftEdgeSecondValue, rectWidth));
            }
            else
            {
                if (rightControllerLeftEdgeSecondValue > rectWidth)
                {
                    rightController.UpdateRectTransform(new Vector2(rectWidth, rectWidth));
                }

                if (rightControllerLeftEdgeSecondValue < 0)
                {
                    // OffSet is too small, means this is hidden on the left (restrict to zero).
                    rightController.UpdateRectTransform(new Vector2(0, rectWidth));
                }
            }
        }

        /// <summary>
        /// Passes the panel width and scale to both resize handlers as their maximum dimensions.
        /// </summary>
        private void PassMaxWidthToHandlers(float width, float pps)
        {
            leftHandler.SetMaximumDimensions(width, pps);
            rightHandler.SetMaximumDimensions(width, pps);
        }

        /// <summary>
        /// Formats start and end seconds to one decimal, so 2.345 becomes 2.3, with the current
        /// culture's decimal separator; both controllers receive both strings.
        /// </summary>
        private void PassVisibleRangeToBarTransformControllers()
        {
            string visibleRangeStartMarginString = _visibleRange.start.GetSeconds().ToString("0.0");
            string visibleRangeEndMarginString = _visibleRange.end.GetSeconds().ToString("0.0");

            leftController.SendHandlerTextsValues(visibleRangeStartMarginString, visibleRangeEndMarginString);
            rightController.SendHandlerTextsValues(visibleRangeStartMarginString, visibleRangeEndMarginString);
        }

        #endregion

        /// <summary>
        /// Forwards the UI scale factor unchanged to both controllers.
        /// </summary>
        public void SetUserScale(float e)
        {
            leftController.UpdateUIScale(e);
            rightController.UpdateUIScale(e);
        }
    }
}
