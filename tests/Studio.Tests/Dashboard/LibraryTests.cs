/*
 * Fills the search index and the server's asset list with motion records, boots the dashboard with
 * the motion library and drives the library through its public calls. One test puts a paid motion
 * in the cart, then checks the totals against the team balance and the refused two-step purchase.
 * The other pages, filters and sorts a 22-record search, then searches the team library. Records
 * are saved before Boot and InitializeAndLoad, so they are in place before the first search.
 */
using System.Linq;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using EntityTypes.MotionLibrary;
using Newtonsoft.Json.Linq;
using UnityEngine;
using JalvorixSession;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using TeamSearch;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class LibraryTests : DashboardTestBase
    {
        /// <summary>The library's index and assets on the stand-ins: a free walk and a paid run.</summary>
        void Catalogue()
        {
            // Builds one index record; a price of zero makes the tier Free, and any other price
            // makes it Paid.
            JObject Motion(string id, string title, float price) => JObject.FromObject(new
            {
                objectID = id, title, categories = new[] { "locomotion" }, publisher = "org1", price_tier = price == 0 ? "Free" : "Paid", price_usd = price, fps = 30,
            });
            // The walk is free and the run costs 4.5; the last two arguments pass no sort field
            // and false.
            AlgoliaIndices.Save(LibraryIndex, new[] { Motion("m1", "Slow walk", 0), Motion("m2", "Fast run", 4.5f) }, null, false);
            foreach (var id in new[] { "m1", "m2" })
                Server.MotionAssets.Add(JObject.Parse($"{{\"id\":\"{id}\",\"title\":\"{id}\",\"price_category\":{{\"id\":\"{(id == "m1" ? "FREE" : "P1")}\",\"price_usd\":1}}}}"));
        }

        [Fact]
        public async Task Cart_totals_its_items_against_the_empty_team_balance_and_the_two_step_purchase_is_refused()
        {
            Catalogue();
            await Boot(motionLibrary: true);
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            // The items manager instances the cart entry prefab, and the cart panel is wired to
            // that manager while it is built.
            var items = View.Create<CartItemsManager>(m => Scene.Set(m, "prefabSource", View.Prefab<CartItemEntry>().gameObject));
            var cart = OnCanvas<CartViewFloatingPanel>(p => Scene.Set(p, "cartItemsManager", items));
            var library = Runtime.motionLibraryManager;
            await library.InitializeAndLoad(Runtime.teamAPI.selectedTeamId, null);
            await library.SearchMotionLibraryAsync("run");
            // Single fails the test unless the query returns exactly one result, the run.
            var run = library.motionLibraryAssetsSearchResult.Single();
            await library.AddAssetToCartAsync(run);

            cart.OpenFloatingPanel();
            // Role data is set before the tick that lets the panel refresh its strings.
            cart.SetUserRoleData("OWNER", true, true);
            PlayerLoop.Tick();
            // The run is listed at 4.5 in the index and the team holds nothing, so the expected
            // strings are $5 against $0.
            Assert.Equal(("$5", "$0"), (cart.TotalPriceString, cart.TeamBalanceString));
            Assert.False(cart.HasSufficientBalance);
            Assert.False(cart.IsPurchaseButtonInteractable);
            Assert.Single(items.GetComponentsInChildren<CartItemEntry>());

            // The first call only switches the button to confirmation; the second call starts the
            // purchase.
            cart.PurchaseItems();
            Assert.Equal("Confirm purchase", cart.CartButtonText);
            cart.PurchaseItems();
            // The purchase runs asynchronously, so the test waits until it is no longer in
            // progress before checking that it was refused and the run stayed in the cart.
            await Until(() => !cart.IsPurchaseInProgress);
            Assert.False(cart.PurchaseCompleted);
            Assert.False(library.IsAssetPurchased(run));
            Assert.Equal(1, library.GetCartItemsCount());
        }
    
        [Fact]
        public async Task Library_search_filters_by_category_sorts_by_name_turns_pages_and_the_team_library_holds_only_purchases()
        {
            // Twenty-one walks titled Walk 00 to Walk 20, with two-digit numbers so their names
            // sort in numeric order.
            var walks = Enumerable.Range(0, 21).Select(i => JObject.FromObject(new { objectID = "w" + i, title = $"Walk {i:00}", categories = new[] { "locomotion" }, publisher = "org1", price_usd = 1f }));
            var records = walks.Append(JObject.FromObject(new { objectID = "wave", title = "Walk and wave", categories = new[] { "gesture" }, publisher = "org1", price_usd = 1f })).ToList();
            AlgoliaIndices.Save(LibraryIndex, records, null, false);
            // The same records go to a second index named with the _name_desc suffix, which the
            // test expects the descending name sort to search.
            AlgoliaIndices.Save(LibraryIndex + "_name_desc", records, "title", true);
            await Boot(motionLibrary: true);
            var library = Runtime.motionLibraryManager;
            await library.InitializeAndLoad(Runtime.teamAPI.selectedTeamId, null);
            var search = new MotionLibrarySearchController(library, JalvorixSession.LibraryType.Motion); // as the library view makes it
            string shown = null;
            // Pages are zero-based, so one is added for the text.
            search.onSearchResultsUpdated += (_, e) => shown = $"{e.resultsCount} results, page {e.paginationState.currentPage + 1} of {e.paginationState.totalPages}";

            await search.SearchMotionLibrary("walk");
            Assert.Equal("22 results, page 1 of 2", shown);
            await search.MovePage(1);
            // Page two holds the 2 records left after the first 20 of the 22, so a page holds 20.
            Assert.Equal(("22 results, page 2 of 2", 2), (shown, search.searchResults.Count));
            await search.MovePage(-5); // no page before the first
            Assert.Equal("22 results, page 1 of 2", shown);

            // Turning on the gesture category leaves only Walk and wave once the search is
            // repeated with filters.
            search.UpdateFilterFacetParameter(library.GetSearchParameter(MotionLibrarySearch.CATEGORIES_FACET_NAME, "gesture"), true);
            await search.RepeatSearchWithFilters();
            Assert.Equal("Walk and wave", search.searchResults.Single().name);
            Assert.True(search.AnyFiltersSelected());
            await search.RepeatLastSearchAndClearFilters();
            // In descending title order Walk and wave comes first, because its a sorts after the
            // digits that follow Walk in Walk 00 to Walk 20.
            await search.SetSortingType(LibraryResultsSorting.NAME_DESC);
            Assert.Equal("Walk and wave", search.searchResults.First().name);

            // The team library lists only the team's purchases, and nothing has been bought.
            var team = new MotionLibrarySearchController(library, JalvorixSession.LibraryType.Team);
            await team.SearchForAllResults();
            Assert.Empty(team.searchResults);
        }
    }
}
