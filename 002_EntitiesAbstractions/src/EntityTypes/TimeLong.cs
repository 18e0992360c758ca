/*
 * Holds animation time as a whole count of 100-nanosecond ticks, so adding and subtracting times
 * stays exact. Seconds and frames are converted in and out by rounding to the nearest tick or
 * frame. Arithmetic, equality, ordering and hashing all work on the tick count, except the
 * comparisons against a double, which compare in seconds.
 */
using System;

namespace EntityTypes {
    /// <summary>A point in animation time, held as whole ticks (10 000 000 a second) so that sums do not drift.</summary>
    public readonly struct TimeLong : IEquatable<TimeLong>, IComparable<TimeLong> {
        /// <summary>
        /// Every conversion between ticks and seconds goes through this constant.
        /// </summary>
        public const long TICKS_PER_SECOND = 10_000_000;

        public static readonly TimeLong zero = new TimeLong(0L);

        public readonly long ticks;

        public TimeLong(long ticks) { this.ticks = ticks; }

        /// <summary>
        /// Rounds to the nearest tick with Math.Round's default midpoint rule (to even): 0.5 s
        /// gives 5 000 000 ticks.
        /// </summary>
        public TimeLong(double seconds) { ticks = (long)Math.Round(seconds * TICKS_PER_SECOND); }

        /// <summary>The time of a frame at the given frame rate.</summary>
        public TimeLong(int frame, double frameRate) : this(frame / frameRate) { }

        public TimeLong(TimeLong other) { ticks = other.ticks; }

        public static TimeLong Seconds(double seconds) => new TimeLong(seconds);

        public static TimeLong Min(TimeLong a, TimeLong b) => a < b ? a : b;
        public static TimeLong Max(TimeLong a, TimeLong b) => a > b ? a : b;

        /// <summary>
        /// Divides in double and then narrows to float, so large times lose precision;
        /// GetSecondsDouble keeps it.
        /// </summary>
        public float GetSeconds() => (float)(ticks / (double)TICKS_PER_SECOND);

        public double GetSecondsDouble() => ticks / (double)TICKS_PER_SECOND;

        /// <summary>The frame the time falls in at a frame rate (the animator's 60 by default); a time between frames rounds to the nearer.</summary>
        public int GetFrame(double frameRate = Entities.Animator.WorldAnimatorController.DEFAULT_FRAME_RATE) => (int)Math.Round(GetSecondsDouble() * frameRate);

        public static TimeLong operator +(TimeLong a, TimeLong b) => new TimeLong(a.ticks + b.ticks);
        public static TimeLong operator -(TimeLong a, TimeLong b) => new TimeLong(a.ticks - b.ticks);
        /// <summary>
        /// The float is widened to double before rounding: 0.1f becomes 0.100000001490116…, which
        /// still rounds to 1 000 000 ticks.
        /// </summary>
        public static TimeLong operator +(TimeLong a, float seconds) => a + new TimeLong((double)seconds);
        public static TimeLong operator -(TimeLong a, double seconds) => a - new TimeLong(seconds);
        /// <summary>The time scaled by a factor (half of a span, twice a duration).</summary>
        public static TimeLong operator *(TimeLong a, double factor) => new TimeLong((long)Math.Round(a.ticks * factor));
        public static bool operator ==(TimeLong a, TimeLong b) => a.ticks == b.ticks;
        public static bool operator !=(TimeLong a, TimeLong b) => a.ticks != b.ticks;
        /// <summary>
        /// The int here is a raw tick count, so t == 0 tests for zero time, while t &lt; 1 compares
        /// in seconds.
        /// </summary>
        public static bool operator ==(TimeLong a, int ticks) => a.ticks == ticks;
        public static bool operator !=(TimeLong a, int ticks) => a.ticks != ticks;
        public static bool operator <(TimeLong a, TimeLong b) => a.ticks < b.ticks;
        public static bool operator >(TimeLong a, TimeLong b) => a.ticks > b.ticks;
        public static bool operator <=(TimeLong a, TimeLong b) => a.ticks <= b.ticks;
        public static bool operator >=(TimeLong a, TimeLong b) => a.ticks >= b.ticks;
        /// <summary>
        /// An int argument binds here through its conversion to double, so it is read as seconds.
        /// </summary>
        public static bool operator <(TimeLong a, double seconds) => a.GetSecondsDouble() < seconds;
        public static bool operator >(TimeLong a, double seconds) => a.GetSecondsDouble() > seconds;

        public int CompareTo(TimeLong other) => ticks.CompareTo(other.ticks);
        public bool Equals(TimeLong other) => ticks == other.ticks;
        public override bool Equals(object obj) => obj is TimeLong other && Equals(other);
        public override int GetHashCode() => ticks.GetHashCode();
        /// <summary>
        /// At most three decimals in invariant culture: 15 000 000 ticks print as "1.5s", and zero
        /// prints as "0s".
        /// </summary>
        public override string ToString() => GetSecondsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "s";
    }
}
