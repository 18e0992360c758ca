/*
 * Onboarding sections, mostly parts of the details panel, with NONE as zero.
 */
namespace Studio2.Scripts.InfoContent
{
    public enum OnboardingSection
    {
        NONE,
        /// <summary>
        /// This is an alias, so None and NONE both equal 0.
        /// </summary>
        None = NONE,
        DETAILS_TRANSFORM,
        DETAILS_ACTOR_FILTERS,
        DETAILS_RETARGETING_OPTIONS,
        DETAILS_DEVICE_DIAGNOSTICS,
        DETAILS_COIL_PRO_OPTIONS
    }
}
