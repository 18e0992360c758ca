namespace Studio2.Scripts.UI
{
    /// <summary>How a <see cref="UIPropertyBehaviour"/> reads its bound property.</summary>
    public enum PropertyType
    {
        /// <summary>
        /// A bound value that is null or not a bool reads as false.
        /// </summary>
        Bool,
        Int,
        String,
    }
}
