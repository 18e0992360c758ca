/*
 * Carries a layer and its new time range for a move or trim request.
 */
using Entities.Helper;
using System;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LayerEditEventArgs : EventArgs
    {
        public TimeRangeLong Range;
        public UILayer Layer;
    }
}
