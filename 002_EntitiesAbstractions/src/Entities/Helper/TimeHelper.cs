/*
 * Turns Unix timestamps into UTC DateTime values and into short relative phrases measured against
 * the current UTC clock.
 */
using System;

namespace Entities.Helper {
    public static class TimeHelper {
        public static DateTime UnixTimeInMillisecondsToDateTime(long milliseconds) =>
            DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;

        /// <summary>How long ago a Unix time (seconds, or milliseconds when that large) was: "just now", "5 minutes ago", ...</summary>
        public static string GetTimeAgo(long unixTime) {
            // Values above 100,000,000,000 count as milliseconds, so 1,700,000,000,000 reads as ms
            // and 1,700,000,000 as seconds.
            var then = unixTime > 100_000_000_000L ? UnixTimeInMillisecondsToDateTime(unixTime) : DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
            var ago = DateTime.UtcNow - then;
            static string Plural(int n, string unit) => $"{n} {unit}{(n == 1 ? "" : "s")} ago";
            // A time in the future gives a negative span and so reads as "just now".
            if (ago.TotalMinutes < 1) return "just now";
            if (ago.TotalHours < 1) return Plural((int)ago.TotalMinutes, "minute");
            if (ago.TotalDays < 1) return Plural((int)ago.TotalHours, "hour");
            if (ago.TotalDays < 30) return Plural((int)ago.TotalDays, "day");
            // Months count as 30 days and years as 365: 45 days gives (int)1.5, "1 month ago", and
            // 400 days gives "1 year ago".
            if (ago.TotalDays < 365) return Plural((int)(ago.TotalDays / 30), "month");
            return Plural((int)(ago.TotalDays / 365), "year");
        }
    }
}
