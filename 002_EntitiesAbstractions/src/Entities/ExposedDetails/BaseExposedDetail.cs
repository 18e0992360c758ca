using System.Text.RegularExpressions;

namespace Entities.ExposedDetails {
    /// <summary>A named member of a component (or other object) shown and edited in the details panel.</summary>
    public abstract class BaseExposedDetail {
        public string name { get; }
        public ExposedPropertyType propertyType { get; }
        /// <summary>The detail's position in the event list that holds it; -1 outside a list.</summary>
        public int index { get; internal set; } = -1;

        protected BaseExposedDetail(string name, ExposedPropertyType propertyType) {
            this.name = name;
            this.propertyType = propertyType;
        }

        /// <summary>The member name as words: "IsCaptureSpaceVisible" → "Is Capture Space Visible".</summary>
        public string GetFriendlyName() {
            var spaced = Regex.Replace(name.TrimStart('_'), "(?<=[a-z0-9])(?=[A-Z])", " ");
            return spaced.Length == 0 ? spaced : char.ToUpperInvariant(spaced[0]) + spaced.Substring(1);
        }

        public abstract object GetValue();

        public abstract bool IsReadOnly();
    }
}
