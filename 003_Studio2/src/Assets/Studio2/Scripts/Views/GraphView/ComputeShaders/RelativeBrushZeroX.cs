/*
 * A brush that draws nothing: every column is black at height 0, with no filling, a zero level of
 * 0 and no key at any time.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public class RelativeBrushZeroX : Studio2.Scripts.Models.Sources.Graph.RelativeBrushAbstract
    {
        /// <summary>
        /// Every override here ignores its arguments and returns a constant.
        /// </summary>
        public override Color32 GetColumnColor(uint index, float relativeColumn)
        {
            return Color.black;
        }

        public override bool UseFilling()
        {
            return false;
        }

        public override float GetZeroHeight()
        {
            return 0;
        }

        public override bool HasKeyInTimeApproximately(float time, float startTime, float endTime)
        {
            return false;
        }
        
        public override float GetColumnHeight(uint index, float relativeColumn)
        {
           return 0; 
        }
    }
}
