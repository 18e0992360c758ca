/*
 * Event arguments for segment edit requests, holding the action, foot, segment, offset and resize
 * side, all read-only after construction. The layer variant adds the UILayer the request came
 * from.
 */
using System;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LayerSegmentEditRequestEventArgs : SegmentEditRequestEventArgs
    {
        public UILayer Layer { get; }
        /// <summary>
        /// Copies all five values from an existing request, so a plain edit request can be raised
        /// again tagged with its layer.
        /// </summary>
        public LayerSegmentEditRequestEventArgs(UILayer layer, SegmentEditRequestEventArgs eventArgs) : base(eventArgs.EditAction, eventArgs.Foot, eventArgs.Segment, eventArgs.Offset, eventArgs.Side)
        {
            Layer = layer;
        }
    }

    public class SegmentEditRequestEventArgs : EventArgs
    {
        public EditAction EditAction { get; }

        public Foot Foot { get; }

        public BoolCurveSegment Segment { get; }

        public float Offset { get; }

        public ResizeHandlerSide Side { get; }

        public SegmentEditRequestEventArgs(EditAction editAction, Foot foot, BoolCurveSegment segment, float offset, ResizeHandlerSide side)
        {
            EditAction = editAction;
            Foot = foot;
            Segment = segment;
            Offset = offset;
            Side = side;
        }
    }
}
