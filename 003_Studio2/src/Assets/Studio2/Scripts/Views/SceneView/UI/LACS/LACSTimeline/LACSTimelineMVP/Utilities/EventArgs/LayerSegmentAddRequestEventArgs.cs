/*
 * Plain data holders for locomotion timeline requests: a per-foot segment list, and add-segment
 * event arguments that carry a foot and time, plus a UI layer in the layer variant.
 */
using System;
using System.Collections.Generic;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LocomotionSegments
    {
        public List<Entities.Helper.BoolCurveSegment> Segments;
        public Foot Foot;
    }

    public class LayerSegmentAddRequestEventArgs : SegmentAddRequestEventArgs
    {
        public UILayer Layer;
    }

    public class SegmentAddRequestEventArgs : EventArgs
    {
        public Foot Foot;
        public TimeLong RequestedTime;
    }
}
