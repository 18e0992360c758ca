using System;

namespace Entities.Helper {
    public static class TimeSpanExtensions {
        /// <summary>The span in its largest whole unit: "30 days", "5 hours", "1 minute", "12 seconds" (negative spans read as zero).</summary>
        public static string ToReadableFormat(this TimeSpan span) {
            if (span < TimeSpan.Zero) span = TimeSpan.Zero;
            static string Count(int n, string unit) => $"{n} {unit}{(n == 1 ? "" : "s")}";
            if (span.TotalDays >= 1) return Count((int)span.TotalDays, "day");
            if (span.TotalHours >= 1) return Count((int)span.TotalHours, "hour");
            if (span.TotalMinutes >= 1) return Count((int)span.TotalMinutes, "minute");
            return Count((int)span.TotalSeconds, "second");
        }
    }
}
