using System;
using Assets.Studio2.Scripts.UI.Elements;
using Serilog;
using Studio.Tests.Support;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Xunit;

namespace Studio.Tests.Managers
{
    public class OnboardingTests : UnityScene
    {
        [Fact]
        public void An_onboarding_hint_shows_its_shipped_text_until_closed_for_good_and_comes_back_after_a_reset()
        {
            using var prefs = new TempPrefs();
            Create<StudioInfoContentManager>(m => Set(m, "_config", new StudioInfoContentManager.StudioInfoContentConfig
            {
                OnboardingSections = ShippedAssetTests.Asset<OnboardingSections>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/OnboardingSections.json"),
            }));
            var hint = Create<OnboardingInfoBox>();
            hint.Initialize(OnboardingSection.DETAILS_TRANSFORM);
            Assert.True(hint.IsVisible);
            Assert.StartsWith("Move, rotate and scale", hint.OnboardingText);

            hint.CloseOnboardingInfoBox();
            Assert.False(hint.IsVisible);
            Assert.False(StudioPlayerPrefs.LoadFromFile(Log.Logger).StudioOnboarding.IsSectionVisible(OnboardingSection.DETAILS_TRANSFORM));
            StudioRuntimeUnity.playerPrefs.ResetOnboardingValues();
            Assert.True(hint.IsVisible);
            StudioRuntimeUnity.studioSettingsOptions.IsOnboardingContentEnabled.Value = false; // the settings switch turns all hints off
            Assert.False(hint.IsVisible);

            hint.Initialize(OnboardingSection.DETAILS_COIL_PRO_OPTIONS);
            Assert.Throws<InvalidOperationException>(hint.OpenLink); // this hint has no link
        }
    }
}
