/*
 * Shows an onboarding hint for one section. Initialize looks up the section's content. The box is
 * visible only when that content exists and player prefs still list the section as visible.
 * Changes to the onboarding-enabled setting and onboarding resets only raise a value change, so
 * bound UI re-reads the computed properties. Those subscriptions are made in Awake and removed in
 * OnDestroy. Closing the box hides the section through player prefs.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Elements
{
    public class OnboardingInfoBox : SerializedPropertyBase
    {
        [SerializeField] private OnboardingSection _onboardingSection;

        private OnboardingSectionContent _sectionContent;
        
        
        protected override void Awake()
        {
            base.Awake();
            
            // The handlers carry no state. They only trigger a refresh, and every visible value is
            // recomputed when read.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsOnboardingContentEnabled.onValueChanged += IsOnboardingContentEnabled_onValueChanged;
            StudioRuntimeUnity.playerPrefs.StudioOnboarding.onOnboardingValuesReset += StudioOnboarding_onOnboardingValuesReset;
        }

        private void OnDestroy()
        {
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsOnboardingContentEnabled.onValueChanged -= IsOnboardingContentEnabled_onValueChanged;
            StudioRuntimeUnity.playerPrefs.StudioOnboarding.onOnboardingValuesReset -= StudioOnboarding_onOnboardingValuesReset;
        }

        private void IsOnboardingContentEnabled_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void StudioOnboarding_onOnboardingValuesReset(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        public void Initialize(OnboardingSection section)
        {
            _onboardingSection = section;
            // Content can be null for a section that has none. In that case IsVisible is false,
            // the text is null and the link button is hidden.
            _sectionContent = StudioInfoContentManager.Config.OnboardingSections.GetSectionContent(_onboardingSection);
            
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// The onboarding-enabled setting is not read here. Its change event only triggers a
        /// refresh of this value.
        /// </summary>
        public bool IsVisible => _sectionContent != null && StudioRuntimeUnity.playerPrefs.StudioOnboarding.IsSectionVisible(_onboardingSection);
        public bool ShowLinkButton => _sectionContent?.HasURL ?? false;
        
        public string OnboardingText => _sectionContent?.Text;

        public void CloseOnboardingInfoBox()
        {
            // Hiding is stored in player prefs rather than on this object, so other boxes for the
            // same section follow it after they refresh.
            StudioRuntimeUnity.playerPrefs.StudioOnboarding.HideSection(_onboardingSection);
            
            RaiseOnValueChanged();
        }
        
        public void OpenLink()
        {
            // ShowLinkButton relies on HasURL, but this check reads LinkURL directly and throws
            // when it is blank.
            if (string.IsNullOrWhiteSpace(_sectionContent.LinkURL))
                throw new InvalidOperationException("No link URL has been defined");
            
            Views.SceneView.UI.UrlHyperlink.OpenUrl(_sectionContent.LinkURL);
        }
    }
}
