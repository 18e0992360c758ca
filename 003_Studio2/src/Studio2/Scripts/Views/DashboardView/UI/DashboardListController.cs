using System.ComponentModel;

namespace Studio2.Scripts.Views.DashboardView.UI
{
    /// <summary>
    /// States displaying the available sorting types
    /// </summary>
    public enum SortingTypes
    {
        // NOTE: Keep in same order as in ScriptableObject!
        //       Images are serialized by the Enum's index
        [Description("Last updated")]       ByLastModifiedDate,
        [Description("Created")]            ByCreatedDate,
        [Description("Name")]               ByName,
        /// <summary>
        /// Appended last as index 3; add new types after it so stored indices stay valid.
        /// </summary>
        [Description("Price")]               ByPrice
    }
}
