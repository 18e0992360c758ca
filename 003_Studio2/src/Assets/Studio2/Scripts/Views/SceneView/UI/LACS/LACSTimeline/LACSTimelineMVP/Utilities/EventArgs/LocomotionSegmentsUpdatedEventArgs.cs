/*
 * Event arguments reporting a foot's updated segment list; the list reference is stored as given,
 * so later changes to it show through.
 */
using System;
using System.Collections.Generic;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LocomotionSegmentsUpdatedEventArgs : EventArgs
    {
        public List<BoolCurveSegment> Segments { get; }
        public Foot Foot { get; }

        public LocomotionSegmentsUpdatedEventArgs(List<BoolCurveSegment> updatedSegmentsList, Foot foot)
        {
            Segments = updatedSegmentsList;
            Foot = foot;
        }
    }
}
