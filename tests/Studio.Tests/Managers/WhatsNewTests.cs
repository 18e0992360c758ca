using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.HelpAndSupportView;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class WhatsNewTests : ManagersScene
    {
        [Fact]
        public void Whats_new_lists_the_shipped_release_text_under_this_versions_title_linking_the_release_notes()
        {
            using var prefs = new TempPrefs();
            Create<StudioInfoContentManager>(m => Set(m, "_config", new StudioInfoContentManager.StudioInfoContentConfig
            {
                StudioReleasesInfo = ShippedAssetTests.Asset<StudioReleases>("Studio2/Assets/Studio2/Scripts/InfoContent/Data/StudioReleases.json"),
            }));

            var list = Create<WhatsNewEntriesInstancerV2>(m => ((GameObject)Get(m, "prefabSource")).AddComponent<WhatsNewEntryV2>());
            var entry = Assert.Single(list.GetComponentsInChildren<WhatsNewEntryV2>());
            Assert.Equal($"What's new in Studio {BuildVersionFileReader.Version}", entry.displayName);
            Assert.StartsWith("Record, clean up and export motion", entry.Description);
            Assert.Equal(UiUtilities.GetUrl(HelpArticles.STUDIO_RELEASE_NOTES), entry.value.GetLinkUrl());
        }
    }
}
