using Entities.Animation.Actions;
using Entities.Helper;
using EntityTypes;

namespace Entities.Animation.Layers {
    /// <summary>A time-action layer of a recorded clip: the action's time maps to the clip's time by an offset.</summary>
    public class TimeActionInstanceLayer : BaseTimeActionLayer {
        public TimeActionInstanceLayer(TimeAction action, TimeLong timeOffset, TimeRangeLong range = null, string friendlyName = null)
            : base(action, timeOffset, range, friendlyName) { }

        /// <summary>Where the action's time zero and its last key fall in clip time.</summary>
        public void GetTimeTransformStartEnd(ref TimeLong start, ref TimeLong end) {
            start = timeOffset;
            end = timeOffset + ((TimeAction)action).GetKeyRange().end;
        }
    }
}
