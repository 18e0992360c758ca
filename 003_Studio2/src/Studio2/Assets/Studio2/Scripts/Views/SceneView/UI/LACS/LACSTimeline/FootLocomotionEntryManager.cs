/*
 * Turns one foot's list of boolean curve segments into timeline entries. It also turns the
 * entries' pixel-based drag, resize, remove and split gestures, and clicks on the empty track,
 * into request events that carry times. UpdateSegments refills the observed segments list, which
 * Awake hands to the base instancer as its data source, and then recomputes each segment's
 * movement limits. OnEntryToBeCreated gives each new entry the current foot, pixel scale and layer
 * duration and subscribes to its gestures; OnEntryToBeDestroyed removes those subscriptions. The
 * manager changes no segment times itself and only raises requests.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Entities.Helper;
using Entities.Abstractions.Generics;
using EntityTypes;
using Studio2.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class FootLocomotionEntryManager : EntryGenericInstancer<LocomotionSegmentEntry>, IPointerClickHandler
    {
        public event EventHandler<SegmentEditRequestEventArgs> onSegmentMovingRequest;
        public event EventHandler<SegmentEditRequestEventArgs> onEditSegmentRequest;
        public event EventHandler<SegmentAddRequestEventArgs> onAddSegmentRequest;
        public event EventHandler<SegmentAddRequestEventArgs> onFillSegmentRequest;
        public event EventHandler<SegmentAddRequestEventArgs> onSplitSegmentRequest;

        [SerializeField] private RightClickContextMenu contextMenu;

        /// <summary>
        /// Observed list bound as the instancer's data source in Awake; SetSegments replaces its
        /// whole contents.
        /// </summary>
        private readonly EventList<BoolCurveSegment> segments = new EventList<BoolCurveSegment>();

        private Foot _foot;

        /// <summary>
        /// Horizontal zoom used by every pixel-to-time conversion here: at the default 200, a
        /// 300-pixel offset becomes 1.5.
        /// </summary>
        private float _pixelsPerSecond = 200f;
        private RectTransform _rectTransform;
        /// <summary>
        /// Upper limit for the last segment and for new entries, 1 until SetTotalLayerDuration
        /// runs. Changing it does not recompute existing limits or update existing entries.
        /// </summary>
        private float _totalLayerDuration = 1f;

        protected override void Awake()
        {
            base.Awake();

            // Must follow base.Awake so the base instancer exists before it receives the list it
            // builds entries from.
            SetDataSource(segments);
            _rectTransform = UnityHelper.GetRectTransform(transform);
        }

        private void Start()
        {
            if (contextMenu != null)
                contextMenu.menuInvokerType = InvokerType.NONE;
        }

        /// <summary>
        /// Clears and refills instead of merging, then recomputes limits so every segment's bounds
        /// match its new neighbours.
        /// </summary>
        private void SetSegments(List<BoolCurveSegment> segs)
        {
            segments.Clear();
            segments.AddRange(segs);
            UpdateSegmentLimits();
        }

        public void UpdateUIScale(float scale)
        {
            foreach (var entry in entries) entry.UpdateUIScale(scale);
        }

        public void UpdatePixelsPerSecond(float value)
        {
            _pixelsPerSecond = value;
            foreach (var entry in entries) entry.UpdatePixelsPerSecond(_pixelsPerSecond);
        }

        public void SetTotalLayerDuration(float tld)
        {
            _totalLayerDuration = tld;
        }


        /// <summary>
        /// Bounds each segment between the end of the previous segment and the start of the next
        /// one, with zero before the first and the layer duration after the last. Example: with
        /// ranges 0.2–0.5 and 0.8–1.0 and a duration of 2, the first gets limits 0 to 0.8 and the
        /// second 0.5 to 2. An empty list sets nothing.
        /// </summary>
        private void UpdateSegmentLimits()
        {
            if (segments.Count > 2)
                for (var i = 0; i < segments.Count; i++)
                {
                    // These are three separate ifs, but with more than two segments each index
                    // matches exactly one of them.
                    if (i == 0)
                        segments[i].SetStartEndLimits(TimeLong.zero, segments[i + 1].segmentRange.start);

                    if (i != 0 && i != segments.Count - 1)
                        segments[i].SetStartEndLimits(segments[i - 1].segmentRange.end, segments[i + 1].segmentRange.start);

                    if (i == segments.Count - 1)
                        segments[i].SetStartEndLimits(segments[i - 1].segmentRange.end, new TimeLong(_totalLayerDuration));
                }

            else if (segments.Count == 2)
            {
                segments[0].SetStartEndLimits(TimeLong.zero, segments[1].segmentRange.start);
                segments[1].SetStartEndLimits(segments[0].segmentRange.end, new TimeLong(_totalLayerDuration));
            }

            else if (segments.Count == 1)
            {
                segments[0].SetStartEndLimits(TimeLong.zero, new TimeLong(_totalLayerDuration));
            }
        }

        /// <summary>
        /// An entry gets the foot and pixel scale that are current when it is created; later
        /// UpdatePixelsPerSecond calls reach it through the entries loop.
        /// </summary>
        protected override void OnEntryToBeCreated(LocomotionSegmentEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.InitializeEntryData(_foot, _pixelsPerSecond);
            entry.SetTotalLayerDuration(_totalLayerDuration);

            entry.onSegmentMoving += SegmentEntryOnSegmentMoving;
            entry.onSegmentMove += SegmentEntryOnSegmentMove;
            entry.onSegmentResize += SegmentEntry_onSegmentResize;
            entry.onSegmentRemove += SegmentEntry_onSegmentRemove;
            entry.onSegmentSplit += SegmentEntry_onSegmentSplit;
        }
        /// <summary>
        /// Unsubscribes the same five handlers, so events from a destroyed entry no longer reach
        /// this manager.
        /// </summary>
        protected override void OnEntryToBeDestroyed(LocomotionSegmentEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onSegmentMoving -= SegmentEntryOnSegmentMoving;
            entry.onSegmentMove -= SegmentEntryOnSegmentMove;
            entry.onSegmentResize -= SegmentEntry_onSegmentResize;
            entry.onSegmentRemove -= SegmentEntry_onSegmentRemove;
            entry.onSegmentSplit -= SegmentEntry_onSegmentSplit;
        }

        /// <summary>
        /// The segments pass through SetSegments, so their limits are recomputed on every update.
        /// </summary>
        public void UpdateSegments(LocomotionSegmentsUpdatedEventArgs eventArgs)
        {
            SetSegments(eventArgs.Segments);
            _foot = eventArgs.Foot;
        }

        /// <summary>
        /// Fired repeatedly while a handle is being dragged. It goes out on onSegmentMovingRequest,
        /// apart from the final onEditSegmentRequest sent when the gesture ends.
        /// </summary>
        private void SegmentEntryOnSegmentMoving(object sender, SegmentMovingEventArgs e)
        {
            var entry = sender as LocomotionSegmentEntry;
            var seg = entry.value;
            var desiredTime = e.GetHandleValue() / _pixelsPerSecond;
            onSegmentMovingRequest?.Invoke(this, new SegmentEditRequestEventArgs(EditAction.Move, _foot, seg, desiredTime, e.HandleSide));
        }

        /// <summary>
        /// End of a whole-segment drag: e.x is the new pixel position, and side Both marks that
        /// both ends shift together.
        /// </summary>
        private void SegmentEntryOnSegmentMove(object sender, Vector2 e)
        {
            var entry = sender as LocomotionSegmentEntry;
            var seg = entry.value;
            var desiredTime = e.x / _pixelsPerSecond;
            onEditSegmentRequest?.Invoke(this, new SegmentEditRequestEventArgs(EditAction.Move, _foot, seg, desiredTime, ResizeHandlerSide.Both));
        }

        /// <summary>
        /// A finished resize is also sent as EditAction.Move; only the handle side tells it apart
        /// from a whole-segment move.
        /// </summary>
        private void SegmentEntry_onSegmentResize(object sender, OnResizeEventArgs e)
        {
            var entry = sender as LocomotionSegmentEntry;
            var seg = entry.value;
            var desiredTime = e.GetHandleValue() / _pixelsPerSecond;

            onEditSegmentRequest?.Invoke(this, new SegmentEditRequestEventArgs(EditAction.Move, _foot, seg, desiredTime, e.HandleSide));
        }

        private void SegmentEntry_onSegmentRemove(object sender, BoolCurveSegment e)
        {
            // Removal passes the segment itself and 0 as the time.
            onEditSegmentRequest?.Invoke(this, new SegmentEditRequestEventArgs(EditAction.Remove, _foot, e, 0, ResizeHandlerSide.Both));
        }

        private void SegmentEntry_onSegmentSplit(object sender, BoolCurveSegment e)
        {
            // Requests a split at the segment's midpoint in ticks, so a segment starting at 100
            // ticks and lasting 50 splits at 125.
            onSplitSegmentRequest?.Invoke(this, new SegmentAddRequestEventArgs
            {
                Foot = _foot,
                RequestedTime = new TimeLong(e.segmentRange.start.ticks + e.segmentRange.duration.ticks / 2)
            });
        }

        /// <summary>
        /// Left click asks for a new segment at the clicked time; right click offers Add and Fill
        /// in the context menu for that same time. Other buttons are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left &&
                eventData.button != PointerEventData.InputButton.Right)
                return;

            // Gives up if the screen point cannot be mapped into this track's rectangle.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position,
                eventData.pressEventCamera,
                out var localPos))
                return;

            var entryWidth = _rectTransform.rect.width;
            // The local point is relative to the pivot; adding half the width gives a distance
            // from the left edge when the pivot is centred. For example, width 400 and local x
            // -100 give 100 pixels.
            var localPosX = entryWidth / 2 + localPos.x;

            // At 200 pixels per second, the 100 pixels above become 0.5.
            var requestedTime = new TimeLong(localPosX / _pixelsPerSecond);

            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    onAddSegmentRequest?.Invoke(this, new SegmentAddRequestEventArgs
                    {
                        Foot = _foot,
                        RequestedTime = requestedTime
                    });
                    break;

                case PointerEventData.InputButton.Right:
                    // Start set the menu's invoker type to NONE, and this handler opens the menu
                    // itself; both items reuse the time computed above.
                    if (contextMenu != null)
                        contextMenu.OpenContextMenu(ctx =>
                        {
                            ctx.AddMenuItem(new ContextMenuItem("Add segment", () =>
                            {
                                onAddSegmentRequest?.Invoke(this, new SegmentAddRequestEventArgs
                                {
                                    Foot = _foot,
                                    RequestedTime = requestedTime
                                });
                            }));

                            ctx.AddMenuItem(new ContextMenuItem("Fill segment", () =>
                            {
                                onFillSegmentRequest?.Invoke(this, new SegmentAddRequestEventArgs
                                {
                                    Foot = _foot,
                                    RequestedTime = requestedTime
                                });
                            }));
                        });
                    break;
            }
        }
    }
}
