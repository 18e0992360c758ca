using Entities.Helper;
using System;

namespace Studio2.Scripts.UI.Tags
{
    /// <summary>
    /// Show a tag in the DataView. 
    /// </summary>
    public class GenericTagEntry : DataViewEntryWithProperty<string>
    {
        public event EventHandler<string> onTagClicked;

        /// <summary>
        /// The view shows the raw value; only Tag applies capitalization.
        /// </summary>
        protected override string ViewName => value;

        /// <summary>
        /// Listeners get the raw value, not the capitalized Tag.
        /// </summary>
        public void OnClick()
        {
            onTagClicked?.Invoke(this, value);
        }

        /// <summary>
        /// Prevents the tag from being modified - the resulting string is always capitalized, no matter what it is set as.
        /// </summary>
        public string Tag => value.CapitalizationCase();
    }
}
