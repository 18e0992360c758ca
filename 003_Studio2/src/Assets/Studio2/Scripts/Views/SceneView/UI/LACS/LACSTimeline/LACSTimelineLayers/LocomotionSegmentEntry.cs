/*
 * Shows one segment of one foot as a draggable, resizable bar, and turns the bar's drag and resize
 * into pixel deltas for the owning manager. A drag start or resize start records the starting
 * edges. Each later drag or resize update is reported as a delta from those edges through
 * onSegmentMoving, and the end of the drag or resize is reported through onSegmentMove or
 * onSegmentResize. The segment's time ranges are turned into pixels with the current pixels per
 * second. A right-click menu offers to remove or split the segment.
 */
using System;
using Entities.Helper;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LocomotionSegmentEntry : DataViewEntryWithProperty<BoolCurveSegment>
    {
        [SerializeField]
        private LayerBarTransformController barTransformController;

        [SerializeField]
        private RightClickContextMenu contextMenu;

        private Foot _foot;

        protected override string ViewName => value.segmentRange.start.ToString();
        
        public event EventHandler<SegmentMovingEventArgs> onSegmentMoving;
        public event EventHandler<Vector2> onSegmentMove;
        public event EventHandler<OnResizeEventArgs> onSegmentResize;
        public event EventHandler<BoolCurveSegment> onSegmentRemove;
        public event EventHandler<BoolCurveSegment> onSegmentSplit;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Dragging and resizing share one handler, because both report the bar's current edges
            // and need only the delta from the starting edges.
            barTransformController.onDragStart += BarTransformController_onDragStart;
            barTransformController.onDragging += BarTransformControllerOnDraggingOrOnResize;
            barTransformController.onResize += BarTransformControllerOnDraggingOrOnResize;
            barTransformController.onDragEnd += BarTransformControllerOnDragEnd;

            barTransformController.onResizeStart += BarTransformController_onResizeStart;
            barTransformController.onResizeEnd += BarTransformController_onResizeEnd;

            // Calls SetDragLimit(true) on the bar controller.
            barTransformController.SetDragLimit(true);

            contextMenu.onContextMenuOpen += ContextMenu_onContextMenuOpen;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            barTransformController.onDragStart -= BarTransformController_onDragStart;
            barTransformController.onDragging -= BarTransformControllerOnDraggingOrOnResize;
            barTransformController.onResize -= BarTransformControllerOnDraggingOrOnResize;
            barTransformController.onDragEnd -= BarTransformControllerOnDragEnd;

            barTransformController.onResizeStart -= BarTransformController_onResizeStart;
            barTransformController.onResizeEnd -= BarTransformController_onResizeEnd;

            contextMenu.onContextMenuOpen -= ContextMenu_onContextMenuOpen;
        }

        /// <summary>
        /// _foot must be set before the colour lookup, which throws for any foot other than Left or
        /// Right. Both ends can be resized, the minimum distance is set to 1, and then the bar is
        /// laid out at the given pixels per second.
        /// </summary>
        public void InitializeEntryData(Foot f, float pps)
        {
            _foot = f;

            barTransformController.SetBarColor(GetFootLockColorTag());
            barTransformController.SetResizing(true, true);
            barTransformController.SetMinimumDistance(1);

            _pixelsPerSecond = pps;

            UpdateVisuals();
            RaiseOnValueChanged();
        }

        private StudioColorTags GetFootLockColorTag()
        {
            switch (_foot)
            {
                case Foot.Left:
                    return StudioColorTags.FootLockL;
                case Foot.Right:
                    return StudioColorTags.FootLockR;
            }

            throw new NotImplementedException(_foot.ToString());
        }

        #region Editing

        private float _pixelsPerSecond = 200;
        private float _totalLayerDuration = 1;

        /// <summary>
        /// NotFound while idle or dragging; holds the grabbed side only between resize start and
        /// resize end, so onSegmentMoving tells a move from a resize.
        /// </summary>
        private ResizeHandlerSide _resizeHandlerSide = ResizeHandlerSide.NotFound;
        private Vector2 _startingEdges = Vector2.zero;

        /// <summary>
        /// Times in seconds are multiplied by pixels per second. At 200 pps, a segment from 1.5 s
        /// to 3 s becomes the pixel range (300, 600). The limit range is converted the same way and
        /// passed as the untrimmed range.
        /// </summary>
        private void UpdateVisuals()
        {
            var untrimmedLeft = value.limitRange.start.GetSeconds() * _pixelsPerSecond;
            var untrimmedRight = value.limitRange.end.GetSeconds() * _pixelsPerSecond;

            var pixels = new Vector2(untrimmedLeft, untrimmedRight);

            var left = value.segmentRange.start.GetSeconds() * _pixelsPerSecond;
            var right = value.segmentRange.end.GetSeconds() * _pixelsPerSecond;

            var pixel = new Vector2(left, right);

            barTransformController.UpdateUntrimmedRange(pixels);
            barTransformController.UpdateRectTransform(pixel);
        }

        public void UpdateUIScale(float val)
        {
            barTransformController.UpdateUIScale(val);
            UpdateVisuals();
        }

        public void UpdatePixelsPerSecond(float val)
        {
            _pixelsPerSecond = val;
            UpdateVisuals();
        }

        /// <summary>
        /// Stores the duration and lays out the bar again; the layout shown here depends on the
        /// ranges and the pixels per second.
        /// </summary>
        public void SetTotalLayerDuration(float f)
        {
            _totalLayerDuration = f;
            UpdateVisuals();
        }

        private void BarTransformController_onDragStart(object sender, Vector2 e)
        {
            _startingEdges = e;
        }

        private void BarTransformControllerOnDraggingOrOnResize(object sender, Vector2 e)
        {
            // With starting edges (100, 300) and current edges (140, 340), the delta is (40, 40),
            // a move of 40 pixels to the right.
            var delta = e - _startingEdges;
            onSegmentMoving?.Invoke(this, new SegmentMovingEventArgs(_resizeHandlerSide, delta));
        }

        private void BarTransformControllerOnDragEnd(object sender, Vector2 e)
        {
            var delta = e - _startingEdges;
            onSegmentMove?.Invoke(this, delta);
        }

        private void BarTransformController_onResizeStart(object sender, OnResizeEventArgs e)
        {
            _resizeHandlerSide = e.HandleSide;
            _startingEdges = e.RangeValues;
        }

        private void BarTransformController_onResizeEnd(object sender, OnResizeEventArgs e)
        {
            // Sends the same handle side with the change in edges since resize start, not the
            // absolute edges, and only then clears the side back to NotFound.
            onSegmentResize?.Invoke(this, new OnResizeEventArgs(e.HandleSide, e.RangeValues - _startingEdges));
            _resizeHandlerSide = ResizeHandlerSide.NotFound;
        }

        #endregion

        #region Contextmenu

        private void ContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            // The lambdas read value when the item is clicked, so they pass the segment this entry
            // holds at that moment.
            var removemenuItem = new ContextMenuItem("Remove segment",
                () => { onSegmentRemove?.Invoke(this, value); });
            contextMenu.AddMenuItem(removemenuItem);
            
            var splitMenuItem = new ContextMenuItem("Split segment",
                () => { onSegmentSplit?.Invoke(this, value); });
            contextMenu.AddMenuItem(splitMenuItem);
        }

        #endregion
    }
}
