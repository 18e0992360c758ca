/*
 * Runs the motion library manager end to end. It seeds the search index with three motions and the
 * server with asset records for two of them, then initializes the library for the signed-in team.
 * The test checks facet counts, text search and category search. It adds a paid motion to the cart
 * and expects checkout to throw while the cart keeps it. It then uploads a file for the free
 * motion and downloads it. Search calls refill motionLibraryAssetsSearchResult, which the later
 * steps read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using EntityTypes.MotionLibrary;
using JalvorixSession;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Studio.Tests.Runtime
{
    [Collection("Settings")]
    public class MotionLibraryTests : RuntimeTestBase
    {
        /// <summary>
        /// Builds one search record: a price of 0 maps to the "Free" tier and any other price to
        /// "Paid".
        /// </summary>
        private static JObject Motion(string id, string title, string category, float price) => JObject.FromObject(new
        {
            objectID = id, title, categories = new[] { category }, publisher = "org1", price_tier = price == 0 ? "Free" : "Paid", price_usd = price, fps = 30,
        });

        [Fact]
        public async Task Search_cart_refused_checkout_and_free_download()
        {
            // m1 and m2 are in locomotion and m3 in gesture, so the locomotion facet counts 2.
            AlgoliaIndices.Save("motion_library", new[] { Motion("m1", "Slow walk", "locomotion", 0), Motion("m2", "Fast run", "locomotion", 4.5f), Motion("m3", "Wave", "gesture", 2) }, null, false);
            foreach (var id in new[] { "m1", "m2" })
                Server.MotionAssets.Add(JObject.Parse($"{{\"id\":\"{id}\",\"title\":\"{id}\",\"price_category\":{{\"id\":\"{(id == "m1" ? "FREE" : "P1")}\",\"price_usd\":1}}}}"));
            var (runtime, _) = await SignedInRuntime();
            runtime.InitializeMotionLibrary(Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost);
            var library = runtime.motionLibraryManager;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Progress and elapsed milliseconds are only printed to the console and are not
            // asserted.
            await library.InitializeAndLoad(runtime.teamAPI.selectedTeamId, new Progress<float>(p => Console.WriteLine($"P {p} {sw.ElapsedMilliseconds}")));
            Console.WriteLine("init " + sw.ElapsedMilliseconds);

            Assert.Equal(2, library.GetSearchParameter(MotionLibrarySearch.CATEGORIES_FACET_NAME, "locomotion").hits);
            var results = await library.SearchMotionLibraryAsync("walk");
            var walk = Assert.Single(library.motionLibraryAssetsSearchResult);
            Assert.Equal("Slow walk", walk.name);
            Assert.Equal(1, results.searchResponse.NbHits);
            Assert.Equal(2, (await library.SearchForSpecificCategoryAsync("locomotion")).searchResponse.NbHits);
            // The team library has no motions, so a search over it returns no hits.
            Assert.Empty((await library.SearchForAllResults(LibraryType.Team)).searchResponse.Hits);

            // The earlier "walk" search narrowed the result list, so the category search runs
            // again to bring "Fast run" back into it.
            await library.SearchForSpecificCategoryAsync("locomotion");
            var run = library.motionLibraryAssetsSearchResult.Single(a => a.name == "Fast run");
            await library.AddAssetToCartAsync(run);
            Assert.Equal(AssetState.USER_IN_CART, library.GetAssetState(run));
            // Checkout of the cart throws, and the paid motion stays unpurchased and still in the
            // cart.
            await Assert.ThrowsAnyAsync<Exception>(() => library.PurchaseAssetsInCartAsync());
            Assert.False(library.IsAssetPurchased(run));
            Assert.Equal(1, library.GetCartItemsCount());

            string folder = Path.Combine(DataPath, "downloads");
            var motionUrl = $"{Server.BaseUrl}/files/motion/m1";
            (await new HttpClient().PutAsync(motionUrl, new ByteArrayContent(new byte[] { 7, 7 }))).EnsureSuccessStatusCode();
            Assert.True(await library.DownloadAssetFbx(walk.molibAssetMetaData.asset_id, folder, "walk", null));
            Assert.Equal(new byte[] { 7, 7 }, File.ReadAllBytes(Path.Combine(folder, "walk.fbx")));
            Assert.Equal(AssetState.Downloaded, library.GetAssetState(walk));
            // Downloading the paid motion that was not bought returns false.
            Assert.False(await library.DownloadAssetFbx(run.molibAssetMetaData.asset_id, folder, "run", null));
        }
    }
}
