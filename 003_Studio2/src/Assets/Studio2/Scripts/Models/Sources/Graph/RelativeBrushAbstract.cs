/*
 * Base for brushes that leave all drawing to subclasses and only keep a refresh counter, which
 * DirtyBrush raises on the calling thread and RefreshID reports.
 */
using Studio2.Scripts.Views.GraphView;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.Graph
{
    public abstract class RelativeBrushAbstract : IRelativeBrush
    {
        private uint refreshID;
        public uint RefreshID() => refreshID;

        public abstract Color32 GetColumnColor(uint index, float relativeColumn);
        public abstract float GetColumnHeight(uint index, float relativeColumn);
        public abstract bool UseFilling();
        public abstract float GetZeroHeight();
        public abstract bool HasKeyInTimeApproximately(float time, float startTime, float endTime);
        
        protected void DirtyBrush() => refreshID++;
        
        /// <summary>
        /// Does nothing by default, for brushes that keep no key-time cache.
        /// </summary>
        public virtual void UpdateKeyTimes()
        {
        }
    }
}
