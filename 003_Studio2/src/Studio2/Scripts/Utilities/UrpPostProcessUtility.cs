namespace Studio2.Scripts.Utilities
{
    /// <summary>Switches on the outline effect of the render pipeline that the 3D view's selection and hover outlines use.</summary>
    public static class UrpPostProcessUtility
    {
        /// <summary>
        /// Only ever goes from false to true; nothing here turns it back off.
        /// </summary>
        public static bool OutlineEffectsEnabled { get; private set; }

        public static void EnableOutlineEffects() => OutlineEffectsEnabled = true;
    }
}
