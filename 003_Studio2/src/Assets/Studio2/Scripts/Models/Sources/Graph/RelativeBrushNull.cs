/*
 * Brush that draws nothing: fully transparent columns of zero height, no filling, a zero baseline
 * and no keys at any time. It can fill an IRelativeBrush slot when there is no curve to show.
 */
using Studio2.Scripts.Views.GraphView;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.Graph
{
    public class RelativeBrushNull : RelativeBrushAbstract
    {
        public override Color32 GetColumnColor(uint index, float relativeColumn)
        {
            return new Color32(0, 0, 0, 0);
        }

        public override float GetColumnHeight(uint index, float relativeColumn)
        {
            return 0;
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
    }
}
