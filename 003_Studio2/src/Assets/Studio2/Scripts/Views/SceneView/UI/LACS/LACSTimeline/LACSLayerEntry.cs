/*
 * Renders one layer as a timeline row and turns user edits on it into requests for other code to
 * act on. UpdateVisuals stores the view start time, the pixels-per-second scale and the zero
 * offset. It then places the untrimmed bar and the locomotion container from the layer's clip
 * times, and the trimmed bar from the layer's range. Edges from bar drags and resizes are turned
 * back into seconds with the same scale and offset, and raised as move or trim requests. Segment
 * edits from the locomotion filter control are re-raised with this layer attached. Until
 * UpdateVisuals runs, the scale is 200 and both offsets are zero, so any earlier conversion uses
 * those values.
 */
using Entities.Helper;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LACSLayerEntry : DataViewEntryWithProperty<UILayer>
    {

        /// <summary>
        /// Reports drag and resize of the layer bar as pixel edges, which the handlers below
        /// convert to times.
        /// </summary>
        [SerializeField] private LayerBarTransformController barTransformController;
        [SerializeField] private LocomotionFilterControl locomotionFilterControl;
        /// <summary>
        /// Row height element, switched between an expanded and a collapsed height by
        /// UpdateLocomotionState.
        /// </summary>
        [SerializeField] private LayoutElement childlLayoutElement;
        /// <summary>
        /// Placed and sized to the untrimmed bar edges, and shifted live while the bar is dragged.
        /// </summary>
        [SerializeField] private RectTransform locomotionFilterContainerRectTransform;

        
        public event EventHandler onParametersChanged;
        public event EventHandler<UILayer> onFootGizmosRequested;
        public event EventHandler onLocomotionNeedsUpdate;
        /// <summary>
        /// Raised for each in-progress segment move, without the onLocomotionNeedsUpdate that
        /// follows a finished move or removal.
        /// </summary>
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentMovingRequest;
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentMoveRequest;
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentRemoveRequest;
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentAddRequest;
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentFillRequest;
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentSplitRequest;
        public event EventHandler<UpdateLocomotionSegmentsEventArgs> onUpdateLocomotionSegmentsRequest;
        public event EventHandler<LayerEditEventArgs> onLayerMoveRequest;
        public event EventHandler<LayerEditEventArgs> onLayerTrimRequest;

        
        protected override string ViewName => value.guid.ToString();
        /// <summary>
        /// Timeline scale in pixels per second, replaced on every UpdateVisuals call.
        /// </summary>
        private float _pixelsPerSecond = 200;
        private float _viewStartTime;

        /// <summary>
        /// Untrimmed bar edges in pixels, as set by the last UpdateVisuals call.
        /// </summary>
        private Vector2 _localBackgroundEdges = Vector2.zero;
        /// <summary>
        /// Trimmed bar edges in pixels, set by UpdateVisuals and again by each resize step.
        /// </summary>
        private Vector2 _foregroundEdges = Vector2.zero;
        /// <summary>
        /// Pixel position of time zero. It is added when range times become pixels and subtracted
        /// when bar edges become times.
        /// </summary>
        private float _timelineZeroOffsest;

        /// <summary>
        /// These subscriptions mirror the ones removed in OnEntryDestroyed. Any handler added here
        /// must also be removed there.
        /// </summary>
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            barTransformController.onDragEnd += BarTransformController_onDragEnd;
            barTransformController.onDrag += BarTransformController_onDrag;
            barTransformController.onResizeEnd += BarTransformController_onResizeEnd;
            barTransformController.onResize += BarTransformController_onResize;

            locomotionFilterControl.onSegmentMovingRequest += LocomotionFilterControlOnSegmentMovingRequest;
            locomotionFilterControl.onSegmentMoveRequest += LocomotionFilterControlOnSegmentMoveRequest;
            locomotionFilterControl.onSegmentAddRequest+= LocomotionFilterControl_OnSegmentAddRequest;
            locomotionFilterControl.onSegmentFillRequest += LocomotionFilterControl_OnSegmentFillRequest;
            locomotionFilterControl.onSegmentSplitRequest += LocomotionFilterControl_OnSegmentSplitRequest;

            StudioUIManager.config.IsElevationTrackingEnabled.onValueChanged += IsElevationTrackingEnabled_onValueChanged;
        }

        private void Start()
        {
            // Uses a scale of 1 when player prefs are not available.
            barTransformController.UpdateUIScale(StudioRuntimeUnity.playerPrefs?.studioSettingsOptions.userScale.Value ?? 1);
            UpdateLocomotionFilterData();
            barTransformController.SetBarColor(value.layerColor);
        }
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            barTransformController.onDragEnd -= BarTransformController_onDragEnd;
            barTransformController.onResizeEnd -= BarTransformController_onResizeEnd;
            barTransformController.onDrag -= BarTransformController_onDrag;
            barTransformController.onResize -= BarTransformController_onResize;
            locomotionFilterControl.onSegmentMovingRequest -= LocomotionFilterControlOnSegmentMovingRequest;
            locomotionFilterControl.onSegmentMoveRequest -= LocomotionFilterControlOnSegmentMoveRequest;
            locomotionFilterControl.onSegmentAddRequest -= LocomotionFilterControl_OnSegmentAddRequest;
            locomotionFilterControl.onSegmentFillRequest -= LocomotionFilterControl_OnSegmentFillRequest;
            locomotionFilterControl.onSegmentSplitRequest -= LocomotionFilterControl_OnSegmentSplitRequest;

            // The config event outlives this entry, and without this removal it would keep calling
            // into it.
            StudioUIManager.config.IsElevationTrackingEnabled.onValueChanged -= IsElevationTrackingEnabled_onValueChanged;


        }
        

        /// <summary>
        /// Forwards in-progress segment moves with this layer attached.
        /// </summary>
        private void LocomotionFilterControlOnSegmentMovingRequest(object sender, SegmentEditRequestEventArgs eventArgs)
        {
            var args = new LayerSegmentEditRequestEventArgs(value, eventArgs);
            
            onSegmentMovingRequest?.Invoke(this, args);
        }

        private void LocomotionFilterControlOnSegmentMoveRequest(object sender, SegmentEditRequestEventArgs eventArgs)
        {

            var args = new LayerSegmentEditRequestEventArgs(value, eventArgs);

            // Move and Remove go to separate events. Any other action throws, so
            // onLocomotionNeedsUpdate is raised only after a handled action.
            switch (eventArgs.EditAction)
            {
                case EditAction.Move:
                   onSegmentMoveRequest?.Invoke(this, args);
                    break;
                case EditAction.Remove:
                    onSegmentRemoveRequest?.Invoke(this, args);
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(eventArgs.EditAction), (int) eventArgs.EditAction, typeof(EditAction));
            }
            onLocomotionNeedsUpdate?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Add, fill and split requests carry the same layer, foot and requested time; only the
        /// raised event differs.
        /// </summary>
        private void LocomotionFilterControl_OnSegmentAddRequest(object sender, SegmentAddRequestEventArgs e)
        {
            var args = new LayerSegmentAddRequestEventArgs
            {
                Layer = value,
                Foot = e.Foot,
                RequestedTime = e.RequestedTime,

            };

            onSegmentAddRequest?.Invoke(this, args);
        }
        private void LocomotionFilterControl_OnSegmentFillRequest(object sender, SegmentAddRequestEventArgs e)
        {
            var args = new LayerSegmentAddRequestEventArgs
            {
                Layer = value,
                Foot = e.Foot,
                RequestedTime = e.RequestedTime
            };

            onSegmentFillRequest?.Invoke(this, args);
        }
        private void LocomotionFilterControl_OnSegmentSplitRequest(object sender, SegmentAddRequestEventArgs e)
        {

            var args = new LayerSegmentAddRequestEventArgs
            {
                Layer = value,
                Foot = e.Foot,
                RequestedTime = e.RequestedTime
            };

            onSegmentSplitRequest?.Invoke(this, args);
        }
        #region BarTransformEvents


        /// <summary>
        /// The final bar edges in pixels become a move request.
        /// </summary>
        private void BarTransformController_onDragEnd(object sender, Vector2 e)
        {
            CalculateMovedRange(e);
        }

        /// <summary>
        /// The trim request is raised from the final edges before they are stored; the locomotion
        /// trim offsets are refreshed afterwards.
        /// </summary>
        private void BarTransformController_onResizeEnd(object sender, OnResizeEventArgs e)
        {
            CalculateTrimmedAnimationRange(e.RangeValues);
            _foregroundEdges = e.RangeValues;
            UpdateLocomotionFilterTrimmedValues();
        }

        /// <summary>
        /// During a drag only the locomotion container moves, by the x part of the pixel delta.
        /// Times are computed once, when the drag ends.
        /// </summary>
        private void BarTransformController_onDrag(object sender, Vector2 e)
        {
            UpdateLocomotionContainerPositionOnDrag(e);
        }

        /// <summary>
        /// A live resize updates the trimmed edges and the locomotion offsets but raises no trim
        /// request.
        /// </summary>
        private void BarTransformController_onResize(object sender, Vector2 e)
        {
            _foregroundEdges = e;
            UpdateLocomotionFilterTrimmedValues();
        }

        #endregion

        private void OnUndoRedoRequested(object sender, EventArgs e)
        {
            onParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A change to elevation tracking refreshes both the bound view and the locomotion data.
        /// </summary>
        private void IsElevationTrackingEnabled_onValueChanged(object sender, bool isElevationTrackingEnabled)
        {
            RaiseOnValueChanged();
            UpdateLocomotionFilterData();
        }

        /// <summary>
        /// Does nothing for layers without any locomotion filter. Otherwise it requests fresh
        /// segments first, then applies the locomotion state and passes on the range duration in
        /// seconds (a range from 1 s to 4 s gives 3). Finally it requests foot gizmos and notifies
        /// the view.
        /// </summary>
        public void UpdateLocomotionFilterData()
        {
            if(value.hasAnyLocomotionFilter == false) return;

            onUpdateLocomotionSegmentsRequest?.Invoke(this, new UpdateLocomotionSegmentsEventArgs() { Layer = value });

            UpdateLocomotionState(value.isLocomotionOn);
            locomotionFilterControl.SetLocomotionData(value.range.end.GetSeconds() - value.range.start.GetSeconds());
            onFootGizmosRequested?.Invoke(this, value);
            RaiseOnValueChanged();
            
        }

        /// <summary>
        /// Applies the same user scale to both child controls.
        /// </summary>
        public void UpdateUserScale(float userScaleValue)
        {
            barTransformController.UpdateUIScale(userScaleValue);
            locomotionFilterControl.UpdateUIScale(userScaleValue);
        }

        /// <summary>
        /// Sets the scale and offsets that drag and resize conversions read, so it must run before
        /// those results are meaningful. Clip times give the untrimmed edges, and the trimmed edges
        /// follow from the layer range.
        /// </summary>
        public void UpdateVisuals(float viewStartTime, float pixelsPerSecond, float zeroPosOffset)
        {
            _pixelsPerSecond = pixelsPerSecond;
            _viewStartTime = viewStartTime;
            _timelineZeroOffsest = zeroPosOffset;

            (float startEdge, float endEdge) = CalculateActionStartEndPosition(value.clipTimeStart, value.clipTimeEnd);

            UpdateRectTransformValues(startEdge, endEdge);

            locomotionFilterControl.UpdatePixelsPerSecond(pixelsPerSecond);
            UpdateLocomotionFilterTrimmedValues();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Writes the state onto the layer, then resizes the row. The row expands only when the
        /// layer also has a locomotion filter.
        /// </summary>
        public void UpdateLocomotionState(bool locomotionState)
        {
            value.isLocomotionOn = locomotionState;

            childlLayoutElement.preferredHeight = ShowLocomotion ? 57 : 19;
            barTransformController.UpdateIsExpanded(ShowLocomotion);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// True only when the layer has a locomotion filter and locomotion is switched on.
        /// </summary>
        public bool ShowLocomotion => value.hasAnyLocomotionFilter && value.isLocomotionOn;
        /// <summary>
        /// pixel = (time − view start) × scale. With a view start of 1 s and 200 px/s, a clip
        /// starting at 2 s lands at 200 and one ending at 3.5 s lands at 500.
        /// </summary>
        private (float, float) CalculateActionStartEndPosition(EntityTypes.TimeLong startTime, EntityTypes.TimeLong endTime)
        {
            float startEdge = (startTime.GetSeconds() - _viewStartTime) * _pixelsPerSecond;
            float endEdge = (endTime.GetSeconds() - _viewStartTime) * _pixelsPerSecond;
            return (startEdge, endEdge);
        }

        #region TimecodeCalculations
        /// <summary>
        /// Inverse of the range-to-pixel formula in UpdateRectTransformValues: seconds = (pixel −
        /// zero offset) / scale. With an offset of 50 and 200 px/s, edges (450, 850) give 2 s to 4
        /// s, raised as the new layer range.
        /// </summary>
        private void CalculateMovedRange(Vector2 backgroundEdges)
        {
            var beginEdge = (backgroundEdges.x - _timelineZeroOffsest) / _pixelsPerSecond;
            var endEdge = (backgroundEdges.y - _timelineZeroOffsest) / _pixelsPerSecond;

            var timeRange = new TimeRangeLong(new TimeLong(beginEdge), new TimeLong(endEdge));


            onLayerMoveRequest?.Invoke(this, new LayerEditEventArgs()
            {
                Range = timeRange,
                Layer = value
            });

            RaiseOnValueChanged();
        }
        /// <summary>
        /// Uses the same pixel-to-seconds conversion as CalculateMovedRange, but raises a trim
        /// request instead.
        /// </summary>
        private void CalculateTrimmedAnimationRange(Vector2 barTransformEdges)
        {
            var beginEdge = (barTransformEdges.x - _timelineZeroOffsest) / _pixelsPerSecond;
            var endEdge = (barTransformEdges.y - _timelineZeroOffsest) / _pixelsPerSecond;

            var timeRange = new TimeRangeLong(new TimeLong(beginEdge), new TimeLong(endEdge));

            onLayerTrimRequest?.Invoke(this, new LayerEditEventArgs { Range = timeRange, Layer = value });

            RaiseOnValueChanged();
        }
       
        #endregion

        #region Locomotion Filter Controller

        
        /// <summary>
        /// Background edges come from the clip times. Foreground edges come from the layer range,
        /// or equal the background edges when both range ends are zero.
        /// </summary>
        private void UpdateRectTransformValues(float startPixel, float endPixel)
        {
            var backgroundEdges = new Vector2(startPixel, endPixel);
            barTransformController.UpdateUntrimmedRange(backgroundEdges);

            UpdateLocomotionContainerRect(backgroundEdges); 
            _localBackgroundEdges = backgroundEdges;
            //Trimmed part of the sensor

            float startTrimmedPixel, endTrimmedPixel;

            if (value.range.start == 0  && value.range.end == 0)
            {
                startTrimmedPixel = startPixel;
                endTrimmedPixel = endPixel;
            }
            else
            {
                // Range times are measured from the zero offset, not the view start time. With an
                // offset of 50 and 200 px/s, a range start of 2 s maps to 450.
                startTrimmedPixel = (float)value.range.start.GetSeconds() * _pixelsPerSecond + _timelineZeroOffsest;
                endTrimmedPixel = (float)value.range.end.GetSeconds() * _pixelsPerSecond + _timelineZeroOffsest;
            }
            
            var foregroundEdges = new Vector2(startTrimmedPixel, endTrimmedPixel);
            _foregroundEdges = foregroundEdges;

                
            barTransformController.UpdateRectTransform(foregroundEdges);
        }

        
        /// <summary>
        /// Gives how far each trimmed edge lies inside its untrimmed edge. Background (100, 500)
        /// and foreground (150, 450) give (50, 50); a trimmed edge outside the background gives a
        /// negative value.
        /// </summary>
        private void UpdateLocomotionFilterTrimmedValues()
        {
            Vector2 trimmedEdgesValues =
                new Vector2(_foregroundEdges.x - _localBackgroundEdges.x, _localBackgroundEdges.y - _foregroundEdges.y);

            locomotionFilterControl.SetTrimmedEdgesValues(trimmedEdgesValues);
        }
        /// <summary>
        /// The container spans the untrimmed bar, starting at its x edge with a width of end minus
        /// start.
        /// </summary>
        private void UpdateLocomotionContainerRect(Vector2 startEndPositions)
        {
            UpdateLocomotionContainerPosition(startEndPositions);
            UpdateLocomotionContainerWidth(startEndPositions);
        }

        private void UpdateLocomotionContainerPosition(Vector2 startEndPositions)
        {
            float containerX = startEndPositions.x; 
            
            locomotionFilterContainerRectTransform.anchoredPosition =
            new Vector2(containerX, locomotionFilterContainerRectTransform.anchoredPosition.y);
        }

        private void UpdateLocomotionContainerPositionOnDrag(Vector2 positionDelta)
        {
            // Translate moves the transform from where it is now, so drag deltas add up. The next
            // UpdateVisuals places it again from absolute edges.
            locomotionFilterContainerRectTransform.transform.Translate(new
                Vector3(positionDelta.x, 0,
                0));
        }

        private void UpdateLocomotionContainerWidth(Vector2 startEndPositions)
        {
            float width = startEndPositions.y - startEndPositions.x; 

            locomotionFilterContainerRectTransform.sizeDelta = new Vector2(width, locomotionFilterContainerRectTransform.sizeDelta.y);
        }

        #endregion

        /// <summary>
        /// The duration is refreshed from the current layer range before the new segments are
        /// applied.
        /// </summary>
        public void UpdateLocomotionSegments(LocomotionSegmentsUpdatedEventArgs eventArgs)
        {
            locomotionFilterControl.SetLocomotionData(value.range.end.GetSeconds() - value.range.start.GetSeconds());
            locomotionFilterControl.UpdateLocomotionSegments(eventArgs);
        }
    }
}
