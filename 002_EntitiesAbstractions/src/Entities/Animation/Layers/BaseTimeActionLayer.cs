using Entities.Animation.Actions;
using Entities.Helper;
using EntityTypes;

namespace Entities.Animation.Layers {
    /// <summary>A layer playing a <see cref="TimeAction"/> placed at timeOffset in the clip and trimmed to its range.</summary>
    public class BaseTimeActionLayer : BaseLayer {
        /// <summary>The clip time at which the action's time zero plays.</summary>
        public TimeLong timeOffset { get; set; }

        public BaseTimeActionLayer(TimeAction action, TimeLong timeOffset, TimeRangeLong range = null, string friendlyName = null)
            : base(action, range, friendlyName) {
            this.timeOffset = timeOffset;
            if (range == null) {
                var keys = action.GetKeyRange();
                this.range = new TimeRangeLong(keys.start + timeOffset, keys.end + timeOffset);
            }
        }

        public override TimeLong ToActionTime(TimeLong clipTime) => clipTime - timeOffset;

        /// <summary>The trimmed range, as played.</summary>
        public void GetRangeStartEnd(ref TimeLong start, ref TimeLong end) {
            start = range.start;
            end = range.end;
        }

        /// <summary>The range of the whole action in clip time, before trimming.</summary>
        public void GetUntrimmedRangeStartEnd(ref TimeLong start, ref TimeLong end) {
            var keys = ((TimeAction)action).GetKeyRange();
            start = keys.start + timeOffset;
            end = keys.end + timeOffset;
        }
    }
}
