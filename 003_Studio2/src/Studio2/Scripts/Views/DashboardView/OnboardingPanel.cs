/*
 * Floating onboarding panel, shown once per user after login. On each successful login it checks
 * the stored list of users who have logged in before and the ShowOnboardingContent preference; a
 * new user is recorded and the panel opens itself. The current page is kept as an enum, exposed as
 * an int for bindings, and changed through SetOnboardingPage, which notifies bound views. The link
 * methods each record a tracking event naming the button, then open a fixed external page. The
 * login subscription lasts from Awake to OnDestroy.
 */
using Assets.Studio2.Scripts.Models;
using Jalvorix.Smartsuit.Studio;
using Studio2.CustomInspector;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes.Login;
using System;

namespace Assets.Studio2.Scripts.Views.DashboardView
{
    [Serializable]
    public class OnboardingPanel : FloatingPanelSerializedProperty
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        public ILoginAPI loginAPI;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ONBOARDING_PANEL;


        /// <summary>
        /// Numbered from 1, so OnboardingInt gives the page number directly, from 1 for First to 5
        /// for Fifth.
        /// </summary>
        public enum OnboardingPage
        {
            First = 1,
            Second = 2,
            Third = 3,
            Fourth = 4,
            Fifth = 5,
        }

        [ReadOnly]
        public OnboardingPage onboardingPageView = OnboardingPage.First;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;


        protected override void Awake()
        {
            base.Awake();
            loginAPI.onUserLoginSuccess += Studio_onUserLoginSuccess;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            loginAPI.onUserLoginSuccess -= Studio_onUserLoginSuccess;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // The shown event is tracked on every open, not only on the first-login open.
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.ONBOARDING_SHOWN);
            BringToTop();
        }

        /// <summary>
        /// A user id already in firstTimeLoggedUsers returns early, so later logins by the same
        /// user never reopen the panel. When the preference is off, the user is not recorded
        /// either, so if the option is turned back on the panel can still appear at their next
        /// login.
        /// </summary>
        private void Studio_onUserLoginSuccess(object sender, JalvorixSession.models.StudioUser e)
        {
            var userId = e.userId;

            // skip if user has logged in before, or they disabled the option in preferences
            if (
                StudioRuntimeUnity.playerPrefs.firstTimeLoggedUsers.Contains(userId) || 
                !StudioRuntimeUnity.playerPrefs.ShowOnboardingContent)
            {
                return;
            }


            // The user is recorded and the prefs saved before the panel opens.
            StudioRuntimeUnity.playerPrefs.firstTimeLoggedUsers.Add(userId);
            StudioRuntimeUnity.playerPrefs.Save();

            OpenFloatingPanel();
        }

        /// <summary>
        /// Read-only int view of the current page for bindings; set it through SetOnboardingPage.
        /// </summary>
        public int OnboardingInt
        {
            get => (int)onboardingPageView;
        }

        /// <summary>
        /// Assigns the page and notifies views; no range check is made here.
        /// </summary>
        public void SetOnboardingPage(OnboardingPage onboardingPage){
            onboardingPageView = onboardingPage;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Each link method passes its own button label to tracking, so events can tell which link
        /// was clicked.
        /// </summary>
        public void OpenFacebookUrl()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("facebook");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://www.facebook.com/examplestudio/");
        }

        public void OpenYoutubeUrl()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("youtube");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
        }

        public void OpenInstagramUrl()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("instagram");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://www.instagram.com/examplestudio");
        }

        public void OpenDiscordUrl()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("discord");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://discord.gg/EXAMPLE_INVITE");
        }

        public void OpenWalkthroughVideo()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("walkthrough_video");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://studio.example/walkthrough");
        }
        
        public void OpenBundlesUrl()
        {
            _mixPanelTrackingManager.TrackOnboardingButtonClicked("hardware_bundles");
            Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl("https://www.studio.example/products/bundles");
        }
    }
}
