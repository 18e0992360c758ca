/*
 * Tests the help and support views: a paginated onboarding modal and the events it tracks, a help
 * link that prints its article URL, onboarding hints built from the shipped sections asset, the
 * what's-new list built from version files in streaming assets, and the keyboard shortcuts panel
 * toggled by a key chord. Each test boots the UI, creates views with View.Create and injects
 * private fields with Scene.Set. The build version reader caches its values in static fields, so
 * the version test clears them both before and after it swaps the streaming assets path.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.HelpAndSupportView;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Jalvorix.Smartsuit.Studio;
using Studio.Tests.Managers;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.UI
{
    public class HelpAndSupportTests : UiTestBase
    {
        /// <summary>
        /// Builds a modal page that has a button only when an article is given; the article name is
        /// parsed into HelpArticles, so an unknown name throws.
        /// </summary>
        static PaginatedModalPage Page(string name, string article = null)
        {
            var page = new PaginatedModalPage { MixpanelName = name, SuperText = "New", TitleText = name + " title", BodyText = "Body", HasButton = article != null, ButtonText = "Read" };
            if (article != null) Scene.Set(page, "_helpArticleUrl", Enum.Parse<HelpArticles>(article));
            return page;
        }

        [Fact]
        public async Task Onboarding_modal_pages_forward_tracks_each_step_and_its_button_opens_the_guide()
        {
            await Boot();
            // The first page has no button; the second links to the calibration guide.
            var modal = View.Create<PaginatedModal>(m => Scene.Set(m, "_pages", new[] { Page("intro"), Page("calibrate", "CALIBRATION_GUIDE") }));

            // Opening by identity shows the first page, and the pagination text counts from one
            // ("1/2").
            FloatingPanel.Open(FloatingPanelIdentity.PAGINATED_MODAL_BASE);
            Assert.Equal(("intro title", "1/2", false, false), (modal.TitleText, modal.PaginationText, modal.HasPrevPage, modal.HasButton));
            modal.NextPage();
            // On the last page there is no next page, and the guide button is shown.
            Assert.Equal(("calibrate title", "2/2", false, true), (modal.TitleText, modal.PaginationText, modal.HasNextPage, modal.ShowPrimaryButton));
            modal.OnButtonClicked();

            // The shown event names the modal after its panel identity, page_to is the zero-based
            // index of the second page, and the click event carries the article URL.
            Assert.Equal("paginated_modal_base", (string)LastTracked("paginated_modal_shown")["modal_name"]);
            Assert.Equal(1, (int)LastTracked("paginated_modal_page_changed")["page_to"]);
            Assert.Equal(HelpArticles.CALIBRATION_GUIDE.GetUrl(), (string)LastTracked("paginated_modal_button_clicked")["button_url"]);
            // NextPage on the last page throws rather than wrapping to the first.
            Assert.Throws<InvalidOperationException>(modal.NextPage);
        }

        [Fact]
        public async Task Help_link_opens_its_article_in_the_browser()
        {
            await Boot();
            var link = View.Create<HelpLink>(l => l.SetHelpArticle(HelpArticles.CALIBRATION_GUIDE));
            // Opening a URL is observed through console output, so Console.Out is swapped out and
            // always restored in the finally block for later tests.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try { link.OpenHelpArticleURL(); }
            finally { Console.SetOut(console); }

            Assert.Contains("Open in a browser: " + HelpArticles.CALIBRATION_GUIDE.GetUrl(), printed.ToString());
            Assert.Equal(("Need help?", "Read our guide"), (link.HelpText, link.LinkText));
        }

        [Fact]
        public async Task Onboarding_hint_shows_its_section_text_until_closed_or_hints_are_turned_off()
        {
            await Boot();
            // The manager gets the shipped onboarding sections JSON, and each hint looks up its
            // text by section.
            View.Create<StudioInfoContentManager>(m => Scene.Set(m, "_config", new StudioInfoContentManager.StudioInfoContentConfig
            {
                OnboardingSections = ShippedAssetTests.Asset<OnboardingSections>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/OnboardingSections.json")
            }));
            var hint = View.Create<OnboardingInfoBox>();
            // A second hint for another section shows that closing one hint leaves the others
            // visible.
            var other = View.Create<OnboardingInfoBox>();

            hint.Initialize(OnboardingSection.DETAILS_TRANSFORM);
            other.Initialize(OnboardingSection.DETAILS_ACTOR_FILTERS);
            Assert.True(hint.IsVisible);
            Assert.StartsWith("Move, rotate and scale", hint.OnboardingText);
            // This section has no link, so there is no link button, and OpenLink throws.
            Assert.False(hint.ShowLinkButton);
            Assert.Throws<InvalidOperationException>(hint.OpenLink);

            hint.CloseOnboardingInfoBox();
            Assert.False(hint.IsVisible);
            Assert.True(other.IsVisible);
            // Turning the onboarding setting off hides hints that were never closed.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsOnboardingContentEnabled.Value = false;
            Assert.False(other.IsVisible);
        }

        [Fact]
        public async Task Whats_new_lists_the_running_version_from_the_build_file_and_opens_its_release_notes()
        {
            await Boot();
            // The real path is kept so that the finally block can restore it.
            string shipped = Application.streamingAssetsPath;
            Application.streamingAssetsPath = Directory.CreateDirectory(Path.Combine(DataPath, "StreamingAssets")).FullName;
            // A version file and an environment JSON with branch and commit hash are written into
            // a fresh StreamingAssets folder under DataPath.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "studio_version.txt"), "2.3.4.5");
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "studio_environment.json"), "{\"branch\":\"release\",\"commit_hash\":\"abcdef123\"}");
            // Clears the cached values so that the reader loads from the new folder instead of
            // returning earlier results.
            ResetBuildVersion();
            try
            {
                View.Create<StudioInfoContentManager>(m => Scene.Set(m, "_config", new StudioInfoContentManager.StudioInfoContentConfig
                {
                    StudioReleasesInfo = ShippedAssetTests.Asset<StudioReleases>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/StudioReleases.json")
                }));
                var list = View.Create<WhatsNewEntriesInstancerV2>(i => Scene.Set(i, "prefabSource", Template<WhatsNewEntryV2>()));
                var entry = list.GetComponentInChildren<WhatsNewEntryV2>();

                Assert.Equal("What's new in Studio 2.3.4.5", entry.displayName);
                entry.OpenLink();
                Assert.Equal(HelpArticles.STUDIO_RELEASE_NOTES.GetUrl(), (string)LastTracked("whats_new_entry_clicked")["url"]);
                // The environment version is branch, a hyphen, the version, then the commit hash
                // cut to seven characters: "abcdef123" becomes "abcdef1".
                Assert.Equal("release-2.3.4.5 (abcdef1)", BuildVersionFileReader.EnvironmentVersion);
            }
            finally
            {
                Application.streamingAssetsPath = shipped;
                ResetBuildVersion();
            }
        }

        /// <summary>
        /// Sets the reader's three private static caches to null by reflection, so the next read
        /// loads the files again.
        /// </summary>
        static void ResetBuildVersion()
        {
            foreach (var name in new[] { "s_version", "s_environment", "s_environmentVersion" })
                typeof(BuildVersionFileReader).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public async Task Shortcut_key_toggles_the_shortcuts_panel_listing_each_group_with_its_keys()
        {
            await Boot();
            var panel = View.Create<KeyboardShortcutsPanel>(p =>
            {
                // The templates nest four levels deep: contexts, then groups, then each group's
                // shortcuts, then each shortcut's keys; every level gets its own child manager and
                // row template.
                Scene.Set(p.GetComponentInChildren<ShortcutContextsManager>(true), "prefabSource", Template<ShortcutContextEntry>());
                Scene.Set(p.GetComponentInChildren<ContextGroupsManager>(true), "prefabSource", Template<ContextGroupEntry>(g =>
                    Scene.Set(g, "groupShortcutsManager", Child<GroupShortcutsManager>(g, m => Scene.Set(m, "prefabSource", Template<KeyboardShortcutEntry>(e =>
                        Scene.Set(e, "shortcutKeysManager", Child<ShortcutKeysManager>(e, k => Scene.Set(k, "prefabSource", Template<KeyEntry>())))))))));
            });

            // Mod is the platform modifier; the same chord opens and closes the panel.
            Press(Mod, Key.Slash);
            Assert.True(panel.IsVisible);
            var contexts = panel.GetComponentsInChildren<ShortcutContextEntry>();
            Assert.Equal("Global", contexts[0].ContextName);
            // The first context is Global, and it is selected when the panel opens.
            Assert.True(contexts[0].IsSelected);
            var undo = panel.GetComponentsInChildren<KeyboardShortcutEntry>().Single(e => e.ShortcutName == "Undo");
            // Undo's keys are the modifier's label followed by Z, and the label depends on which
            // key Mod is.
            Assert.Equal(new[] { Mod == Key.LeftCtrl ? "L Ctrl" : "L Meta", "Z" }, undo.GetComponentsInChildren<KeyEntry>().Select(k => k.Key));
            Press(Mod, Key.Slash);
            Assert.False(panel.IsVisible);
        }
    }
}
