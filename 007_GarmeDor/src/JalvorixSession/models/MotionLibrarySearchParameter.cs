/*
 * Holds one facet value with its category and hit count. The display name is lowercased before
 * title-casing, because ToTitleCase leaves all-capital words as they are, and underscores become
 * spaces: "WALK_CYCLE" shows as "Walk Cycle". Filters keep the raw value.
 */
using System.Globalization;

namespace JalvorixSession.models
{
    /// <summary>A facet value: shown with words capitalised and underscores as spaces.</summary>
    public class MotionLibrarySearchParameter : IMotionLibrarySearchParameter
    {
        private readonly string _category;
        private readonly string _name;

        public long hits { get; }

        public MotionLibrarySearchParameter(string category, string name, long hits)
        {
            _category = category;
            _name = name;
            this.hits = hits;
        }

        public string GetFilterParameterName() => _name;
        public string GetFilterParameterDisplayName() => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(_name.Replace('_', ' ').ToLowerInvariant());
        public string GetFilterCategoryName() => _category;
    }
}
