using EntityTypes;

namespace Entities.Helper {
    /// <summary>A span of animation time from start to end.</summary>
    public class TimeRangeLong {
        public TimeLong start { get; private set; }
        public TimeLong end { get; private set; }
        public TimeLong duration => end - start;
        /// <summary>The duration, or zero when the end is before the start.</summary>
        public TimeLong nonNegativeDuration => end > start ? end - start : TimeLong.zero;

        public TimeRangeLong() : this(TimeLong.zero, TimeLong.zero) { }

        public TimeRangeLong(TimeLong start, TimeLong end) {
            this.start = start;
            this.end = end;
        }

        public void SetStart(TimeLong value) => start = value;

        public void SetEnd(TimeLong value) => end = value;

        public bool Contains(TimeLong time) => time >= start && time <= end;

        public override string ToString() => $"[{start}, {end}]";
    }
}
