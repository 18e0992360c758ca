/*
 * Checks DashboardHomePromoTile selection. Tile boots the dashboard, routes Mixpanel events into a
 * temp store, and sets up a tile from promo data with the given link. A link to a known dashboard
 * panel must switch to that panel and store one "dashboard_home_promotile_clicked" event with
 * client id, promo name, url, team and UI context. A link to no known panel must throw
 * NotImplementedException, leave Home selected and store nothing. Each test sets the static
 * publisher back to null in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using GarmeDor.models;
using Newtonsoft.Json.Linq;
using Serilog;
using Studio.Tests.Dashboard;
using Studio2.Scripts.Managers;
using StudioRuntimes.Mixpanel;
using Xunit;

namespace Studio.Tests.Managers
{
    public class PromoTileTests : DashboardTestBase
    {
        async Task<(DashboardHomePromoTile, MixpanelEventProcessor)> Tile(string link)
        {
            await Boot();
            var events = new MixpanelEventProcessor(Directory.CreateTempSubdirectory().FullName);
            StudioRuntimeUnity.mixpanelEventPublisher = events;
            var tile = View.Create<DashboardHomePromoTile>();
            // Name and Link reappear in the tracked event as promo_name and url.
            tile.InitializeData(new RmpPromoTile { Id = "1", Name = "library-promo", Title = "Motion library", ImageUrl = "promo", Link = link });
            tile.Initialize(Log.Logger, new StudioMixPanelTrackingManager("client"));
            return (tile, events);
        }

        [Fact]
        public async Task Clicking_a_deeplink_tile_opens_its_dashboard_panel_and_tracks_the_click_with_the_base_properties()
        {
            var (tile, events) = await Tile("studio/dashboard/motion-library");
            try
            {
                tile.RequestSelect();
                // The path "studio/dashboard/motion-library" selects the MotionLibrary panel.
                Assert.Equal(DashboardPanelsEnum.MotionLibrary, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
                var sent = events.ReadStored().Single();
                Assert.Equal("dashboard_home_promotile_clicked", sent.event_name);
                Assert.Equal("client", sent.client_id);
                var properties = JObject.Parse(sent.event_properties);
                Assert.Equal("library-promo", (string)properties["promo_name"]);
                Assert.Equal("studio/dashboard/motion-library", (string)properties["url"]);
                Assert.Equal(Runtime.teamAPI.selectedTeamId.Value, (string)properties["team_id"]);
                // The UI context is the motion library's, so tracking reads the context after the
                // panel switch.
                Assert.Equal("motionlibrarycontext", (string)properties["ui_context"]);
            }
            finally { StudioRuntimeUnity.mixpanelEventPublisher = null; }
        }

        [Fact]
        public async Task A_deeplink_to_no_known_panel_is_refused_and_nothing_is_tracked()
        {
            var (tile, events) = await Tile("studio/dashboard/nowhere");
            try
            {
                // The throw comes before any panel change or stored event, as the two asserts
                // below check.
                Assert.Throws<NotImplementedException>(tile.RequestSelect);
                Assert.Equal(DashboardPanelsEnum.Home, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
                Assert.Empty(events.ReadStored());
            }
            finally { StudioRuntimeUnity.mixpanelEventPublisher = null; }
        }
    }
}
