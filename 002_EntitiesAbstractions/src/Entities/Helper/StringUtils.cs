using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Entities.Helper {
    public static class StringUtils {
        /// <summary>First letter upper case, the rest lower case: "female" → "Female".</summary>
        public static string CapitalizationCase(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1).ToLowerInvariant();

        /// <summary>The items joined with commas, each capitalized: ["walk", "run"] → "Walk, Run".</summary>
        public static string StringBuildListElements(IEnumerable<string> items) =>
            items == null ? "" : string.Join(", ", items.Where(i => !string.IsNullOrWhiteSpace(i)).Select(CapitalizationCase));

        /// <summary>"Some TextHere" → "some_text_here".</summary>
        public static string ToSnakeCase(string text) =>
            string.IsNullOrEmpty(text) ? text : Regex.Replace(Regex.Replace(text.Trim(), "(?<=[a-z0-9])(?=[A-Z])", "_"), @"[\s\-]+", "_").ToLowerInvariant();
    }
}
