/*
 * Builds the info content manager from the shipped release and onboarding JSON, with temporary
 * prefs that are disposed after the base scene. One test checks the single What's new entry: its
 * title with the build version, its description and its release notes link. The other follows an
 * onboarding hint through closing, which is saved to the prefs file, and a reset that shows it
 * again. It also covers the settings switch that hides all hints and a hint that has no link.
 */
using System;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.Views.HelpAndSupportView;
using Serilog;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The release notes and onboarding hints the scene's info content manager holds, read from their shipped data.</summary>
    public class InfoContentTests : ManagersScene, IDisposable
    {
        readonly TempPrefs prefs = new TempPrefs();

        /// <summary>
        /// The config is set on the manager as it is created, before any list or hint reads from
        /// it.
        /// </summary>
        public InfoContentTests() => Create<StudioInfoContentManager>(m => Set(m, "_config", new StudioInfoContentManager.StudioInfoContentConfig
        {
            StudioReleasesInfo = ShippedAssetTests.Asset<StudioReleases>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/StudioReleases.json"),
            OnboardingSections = ShippedAssetTests.Asset<OnboardingSections>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/OnboardingSections.json"),
        }));

        public override void Dispose()
        {
            // The scene is torn down before the prefs it used are disposed.
            base.Dispose();
            prefs.Dispose();
        }

        [Fact]
        public void Whats_new_lists_the_shipped_release_text_under_this_versions_title_linking_the_release_notes()
        {
            // The row prefab gets the entry component, so the one row the list makes holds the
            // release text.
            var list = Create<WhatsNewEntriesInstancerV2>(m => ((GameObject)Get(m, "prefabSource")).AddComponent<WhatsNewEntryV2>());
            var entry = Assert.Single(list.GetComponentsInChildren<WhatsNewEntryV2>());
            Assert.Equal($"What's new in Studio {BuildVersionFileReader.Version}", entry.displayName);
            Assert.StartsWith("Record, clean up and export motion", entry.Description);
            Assert.Equal(UiUtilities.GetUrl(HelpArticles.STUDIO_RELEASE_NOTES), entry.value.GetLinkUrl());
        }

        [Fact]
        public void An_onboarding_hint_shows_its_shipped_text_until_closed_for_good_and_comes_back_after_a_reset()
        {
            var hint = Create<OnboardingInfoBox>();
            hint.Initialize(OnboardingSection.DETAILS_TRANSFORM);
            Assert.True(hint.IsVisible);
            Assert.StartsWith("Move, rotate and scale", hint.OnboardingText);

            hint.CloseOnboardingInfoBox();
            Assert.False(hint.IsVisible);
            // Reading the prefs file again shows that closing the hint saved its hidden state to
            // disk, not only in memory.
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
