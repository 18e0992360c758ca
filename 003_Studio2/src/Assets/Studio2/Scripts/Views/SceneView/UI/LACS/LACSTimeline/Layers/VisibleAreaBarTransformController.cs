/*
 * A bar controller for the visible-area bar that reports its pixel edges while it is resized and
 * holds the texts for its two handles.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class VisibleAreaBarTransformController : LayerBarTransformController
    {
        public string RightHandlerTextLabel { get; private set; }
        public string LeftHandlerTextLabel { get; private set; }
        
        public event System.EventHandler<Vector2> onResizeDrag;

        public override void ResizeHandlerBase_onBarResize(object sender, Vector2 e)
        {
            base.ResizeHandlerBase_onBarResize(sender, e);
            
            // The edge pixels are computed again after the base resize, so the event carries the
            // edges after this drag step as (start, end).
            CalculateBarStartingAndEndingPixels();
            onResizeDrag?.Invoke(this, new Vector2(BarStartingPixel, BarEndingPixel));
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Note the order of the arguments: right text first, then left. Views are told of the
        /// change at once.
        /// </summary>
        public void SendHandlerTextsValues(string right, string left)
        {
            RightHandlerTextLabel = right;
            LeftHandlerTextLabel = left;
            
            RaiseOnValueChanged();
        }

        public float GetLeftEdgeValue()
        {
            return BarStartingPixel;
        }

        public float GetRightEdgeValue()
        {
            return BarEndingPixel;
        }
    }
}
