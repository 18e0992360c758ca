using Entities.Animation.AnimXCurves;
using EntityTypes;

namespace Entities.Helper {
    /// <summary>A span where a bool curve is on (a foot lock): its start key (on) and end key (off; index -1 when the
    /// curve stays on to the end), and the range it may grow into before meeting its neighbours.</summary>
    public class BoolCurveSegment {
        public KeyInfo startKey { get; }
        public KeyInfo endKey { get; }
        public TimeRangeLong segmentRange { get; }
        public TimeRangeLong limitRange { get; private set; }

        public BoolCurveSegment(KeyInfo startKey, KeyInfo endKey) {
            this.startKey = startKey;
            this.endKey = endKey;
            segmentRange = new TimeRangeLong(startKey.time, endKey.time);
            limitRange = new TimeRangeLong(startKey.time, endKey.time);
        }

        public void SetStartEndLimits(TimeLong start, TimeLong end) => limitRange = new TimeRangeLong(start, end);
    }
}
