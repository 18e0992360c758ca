/*
 * Builds a colour theme plus colour and icon managers in a scene, then binds a dashboard syncing
 * row to a project item. It checks the row's tooltip, icon colour and sprite as the item's status
 * changes.
 */
using System;
using GarmeDor.models;
using Studio.Tests.Support;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing;
using StudioRuntimes.Syncing;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ThemeTests : UnityScene
    {
        [Fact]
        public void A_failed_sync_row_takes_the_themes_error_colour_and_icon_and_an_unthemed_tag_the_not_found_colour()
        {
            var theme = ScriptableObject.CreateInstance<ColorTheme>();
            // ColorNotFound is magenta and SignalRed500 is half magenta, so the two values show
            // which lookup path a colour took.
            Set(theme, "studioColors", new SerializedDictionary<StudioColorTags, Color>
                { [StudioColorTags.ColorNotFound] = Color.magenta, [StudioColorTags.SignalRed500] = Color.magenta * 0.5f });
            // The UI tag SignalErrorPrimary maps to SignalRed500; this is the only UI tag the
            // theme defines.
            Set(theme, "uiColors", new SerializedDictionary<UIColorTags, StudioColorTags> { [UIColorTags.SignalErrorPrimary] = StudioColorTags.SignalRed500 });
            Create<StudioColorManager>(m => Set(m, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme }));
            // The sprite has zero size; only its identity is checked.
            var failedIcon = Sprite.Create(Texture2D.blackTexture, Rect.zero, Vector2.zero);
            Create<StudioIconManager>(m => Set(m, "_config", new StudioIconManager.StudioIconManagerConfig
                { syncItemStatusIcons = { [SyncItemStatus.FAILED] = failedIcon } }));
            var item = new SyncingDashboardItem(new RmpProject { name = "Shoot" }, null);
            var row = Create<DashboardSyncingItemEntry>();
            // The row is bound before any status change, so it must follow the item's later
            // updates.
            row.InitializeData(item);

            item.SetStatus(SyncItemStatus.FAILED, new Exception("disk full"));
            // FAILED with an exception yields the tooltip "Sync failed: " plus the message, and
            // the error colour reached through the UI tag.
            Assert.Equal(("Sync failed: disk full", Color.magenta * 0.5f), (row.StatusTooltip, row.IconColor));
            Assert.Same(failedIcon, row.IconSprite);
            item.SetStatus(SyncItemStatus.SYNCED);
            Assert.Equal(Color.magenta, row.IconColor); // the theme has no colour for the normal icon
        }
    }
}
