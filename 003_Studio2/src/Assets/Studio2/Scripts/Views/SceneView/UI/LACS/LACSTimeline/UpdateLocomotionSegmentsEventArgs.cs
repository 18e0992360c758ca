/*
 * Names the layer whose locomotion segments should be refreshed.
 */
using System;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class UpdateLocomotionSegmentsEventArgs : EventArgs
    {
        public UILayer Layer;
    }
}
