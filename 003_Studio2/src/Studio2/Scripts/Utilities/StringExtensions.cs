using System;

namespace Studio2.Scripts.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns true if source contains toCheck using the given comparison
        /// 
        /// Usage:
        ///     string search = ...;
        ///     string result;
        ///
        ///     // Case-sensitive
        ///     if (result.Contains(search, StringComparison.Ordinal))
        ///     
        ///     // Ignore case
        ///     if (result.Contains(search, StringComparison.OrdinalIgnoreCase))
        ///     
        ///     // Culture-aware
        ///     if (result.Contains(search, StringComparison.CurrentCultureIgnoreCase))
        ///     
        ///     // Culture-unaware
        ///     if (result.Contains(search, StringComparison.InvariantCultureIgnoreCase))
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // With a null source the lifted comparison of a null int? with 0 is false, so the
            // result is false. An empty toCheck matches at index 0 and gives true; a null toCheck
            // throws from IndexOf.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
