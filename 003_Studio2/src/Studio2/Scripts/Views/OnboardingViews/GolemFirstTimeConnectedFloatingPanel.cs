/*
 * A popup panel registered under the Golem first-time-connected onboarding identity, with no
 * behaviour of its own.
 */
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.OnboardingViews
{
    public class GolemFirstTimeConnectedFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ONBOARDING_GOLEM_FIRST_TIME_CONNECTED;
    }
}
