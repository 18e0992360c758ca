/*
 * Runs the motion library for one team at a time: searches go straight to the search index, while
 * cart, balance, ownership, checkout and download links go through team API queries, mutations and
 * subscriptions. InitializeAndLoad sets the team, reads the publishers, the cart and the owned
 * set, gets facet counts and the newest motions from a single search, then subscribes to checkout
 * and top-up notices. Cart calls change the local cart only after the backend call returns, and
 * every checkout, local or notified, passes through OnCheckout, which moves items from the cart
 * into the owned set. ClearTeam and Dispose drop the subscriptions and all team state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using Algolia.Search.Models.Search;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using EntityTypes.MotionLibrary;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeamSearch;
using TeamSearch.models;

namespace JalvorixSession
{
    /// <summary>The motion library: search over the library's index (one index per sorting), publishers and the
    /// team's store data over the backend's motion library operations: its cart, balance, checkout (paid from the
    /// team balance), the motions it owns, and downloads (free motions, or owned ones).</summary>
    public class MotionLibraryManager : IMotionLibraryManager
    {
        /// <summary>
        /// Search pages are counted in blocks of this size, so page 0 holds hits 0–19 and page 2
        /// holds hits 40–59.
        /// </summary>
        public const int HITS_PER_PAGE = 20;
        /// <summary>
        /// The facets whose value counts Load requests and stores in _facets, in this order.
        /// </summary>
        private static readonly string[] s_facets = { MotionLibrarySearch.CATEGORIES_FACET_NAME, MotionLibrarySearch.SUB_CATEGORIES_FACET_NAME, MotionLibrarySearch.PUBLISHER_FACET_NAME };
        /// <summary>
        /// One client shared by preview downloads and file-link downloads; no headers are set on it
        /// here.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();

        private readonly TeamApi _teamApi;
        private readonly ILibraryAssetDownloader _downloader;
        private readonly SearchClient _searchClient;
        /// <summary>
        /// Base index name; sortings other than NEW_FIRST add a suffix to it in Search.
        /// </summary>
        private readonly string _indexName;
        /// <summary>
        /// Base address for animation preview files.
        /// </summary>
        private readonly string _cdnUrl;
        /// <summary>
        /// Facet name to its values, sorted by descending count; empty until Load has run.
        /// </summary>
        private readonly Dictionary<string, EventList<IMotionLibrarySearchParameter>> _facets = new Dictionary<string, EventList<IMotionLibrarySearchParameter>>();
        /// <summary>
        /// Local copy of the backend cart, changed only after the matching mutation succeeds.
        /// </summary>
        private readonly EventList<MotionLibraryAssetViewData> _cartData = new EventList<MotionLibraryAssetViewData>();
        /// <summary>
        /// Asset ids the team is entitled to; LoadOwned fills it, OnCheckout extends it, and it
        /// limits non-Motion searches.
        /// </summary>
        private readonly HashSet<AssetId> _owned = new HashSet<AssetId>();
        /// <summary>
        /// Ids written to disk by DownloadAssetFbx in this instance only; GetAssetState checks it
        /// first.
        /// </summary>
        private readonly HashSet<AssetId> _downloaded = new HashSet<AssetId>();
        private List<RmpOrganization> _organizations = new List<RmpOrganization>();
        /// <summary>
        /// Load sets this before its first await, so calls made while a load is running already see
        /// the new team; ClearTeam sets it back to null.
        /// </summary>
        private TeamId _team;
        /// <summary>
        /// Null until a cart exists; AddAssetToCartAsync creates one when needed, and checkout or
        /// ClearTeam resets it.
        /// </summary>
        private string _cartId;
        private LibraryResultsSorting _sorting;
        /// <summary>
        /// The last search, kept for GetSearchResultsCount and AnyFacetFiltersSelected; null before
        /// any search and after ClearSearch.
        /// </summary>
        private MotionLibrarySearch.LibrarySearchResults _lastResults;
        private bool _lastWasPublisherSearch;
        /// <summary>
        /// The most recent Load task, so InitializeAndLoad can reuse it while it is still running.
        /// </summary>
        private Task _loading;

        /// <summary>
        /// Raised after every SearchAndKeep, once the result list has been replaced.
        /// </summary>
        public event EventHandler onSearchResultsReturned;
        public event EventHandler onMotionLibrarySearchInitialized;
        /// <summary>
        /// Raised only after DownloadAssetFbx writes a file, because the asset's state has changed
        /// to Downloaded.
        /// </summary>
        public event EventHandler onSelectionChanged;
        public event EventHandler<CartUpdatedEventArgs> onCartUpdated;
        public event EventHandler onTeamLibraryDataUpdated;
        public event EventHandler onTeamBalanceTopUp;
        /// <summary>
        /// Carries the cart entries matched to the order's lines, taken before the cart is cleared.
        /// </summary>
        public event EventHandler<List<MotionLibraryAssetViewData>> onTeamPurchaseCompleted;

        /// <summary>
        /// Both lists are cleared and refilled as a whole: the first on every search, the second on
        /// every Load.
        /// </summary>
        public EventList<MotionLibraryAssetViewData> motionLibraryAssetsSearchResult { get; } = new EventList<MotionLibraryAssetViewData>();
        public EventList<MotionLibraryAssetViewData> motionLibraryNewestAssets { get; } = new EventList<MotionLibraryAssetViewData>();

        /// <summary>
        /// Only stores its dependencies; nothing is fetched until InitializeAndLoad.
        /// </summary>
        public MotionLibraryManager(TeamApi teamApi, ILibraryAssetDownloader downloader, SearchClient searchClient, string indexName, string cdnUrl)
        {
            _teamApi = teamApi;
            _downloader = downloader;
            _searchClient = searchClient;
            _indexName = indexName;
            _cdnUrl = cdnUrl;
        }

        /// <summary>Loads the team's store data, the facets and the newest motions, and follows the team's checkouts and
        /// top-ups. A load of the same team already running is the one awaited.</summary>
        public Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor)
        {
            // Two calls for team A while A is still loading get the same task; a call for team B,
            // or any call after the load has finished, starts a new Load.
            if (_loading != null && !_loading.IsCompleted && _team == teamId)
                return _loading;
            return _loading = Load(teamId, progressor);
        }

        private async Task Load(TeamId teamId, IProgress<float> progressor)
        {
            // On the first load _team is null, so nothing is cleared; switching teams drops the
            // old team's subscriptions and state.
            if (_team != null && _team != teamId)
                ClearTeam();
            _team = teamId;
            var organizations = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.ListOrganizations);
            // Missing data gives an empty list rather than null, so the organization lookups never
            // meet a null.
            _organizations = organizations?.Data?["listOrganizations"]?.ToObject<List<RmpOrganization>>() ?? new List<RmpOrganization>();
            // Progress goes to 0.25, 0.5, 0.75 and then 1 as each stage ends.
            progressor?.Report(0.25f);
            // Both loads read _team and query with the cache disabled, so they reflect the backend
            // as it is now.
            await LoadCart();
            await LoadOwned();
            progressor?.Report(0.5f);

            // One empty, unfiltered query on the base index serves two purposes: its facet counts
            // fill _facets and its first 20 hits become the newest motions.
            SearchResponse<MotionLibraryAssetHit> all = await Search("", 0, null, null, LibraryResultsSorting.NEW_FIRST, s_facets.ToList());
            foreach (string facet in s_facets)
            {
                var values = new EventList<IMotionLibrarySearchParameter>();
                // A facet missing from the response gets an empty list; counts of Walk 12 and Run
                // 30 list Run first.
                foreach (var value in all.Facets.TryGetValue(facet, out var counts) ? counts.OrderByDescending(c => c.Value) : Enumerable.Empty<KeyValuePair<string, long>>())
                    values.Add(new MotionLibrarySearchParameter(facet, value.Key, value.Value));
                _facets[facet] = values;
            }
            Replace(motionLibraryNewestAssets, all.Hits);
            progressor?.Report(0.75f);

            // Checkouts the backend reports for this team go through OnCheckout; for a checkout
            // made here, the second pass finds the cart already cleared and passes an empty
            // purchased list.
            await _teamApi.Subscribe<JObject>(MotionLibrarySchema.Subscriptions.OnCheckoutTeamCart(teamId), r => OnCheckout(r.Data?["onCheckoutTeamCart"]?.ToObject<RmpOrder>()));
            await _teamApi.Subscribe<JObject>(MotionLibrarySchema.Subscriptions.OnTeamBalanceTopUp(teamId), _ => onTeamBalanceTopUp?.Invoke(this, EventArgs.Empty));
            progressor?.Report(1f);
            // Raised only after every stage, subscriptions included, has finished.
            onMotionLibrarySearchInitialized?.Invoke(this, EventArgs.Empty);
            onTeamLibraryDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        #region Search

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0, Dictionary<string, List<string>> filters = null,
            LibraryType libraryType = LibraryType.Purchase, LibraryResultsSorting sorting = default)
        {
            // Cleared before the search; a publisher search sets it again only after its results
            // come back.
            _lastWasPublisherSearch = false;
            return SearchAndKeep(query, page, filters, libraryType, sorting);
        }

        /// <summary>
        /// A category search is an empty query on page 0 with a single categories filter.
        /// </summary>
        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificCategoryAsync(string categoryName, LibraryType libraryType = LibraryType.Purchase,
            LibraryResultsSorting sorting = default) =>
            SearchMotionLibraryAsync("", 0, new Dictionary<string, List<string>> { [MotionLibrarySearch.CATEGORIES_FACET_NAME] = new List<string> { categoryName } }, libraryType, sorting);

        public async Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificPublisherAsync(string publisherId, LibraryType libraryType = LibraryType.Purchase,
            LibraryResultsSorting sorting = default)
        {
            var results = await SearchAndKeep("", 0, new Dictionary<string, List<string>> { [MotionLibrarySearch.PUBLISHER_FACET_NAME] = new List<string> { publisherId } }, libraryType, sorting);
            // Set after SearchAndKeep has returned, so onSearchResultsReturned handlers still see
            // the previous search's value.
            _lastWasPublisherSearch = true;
            return results;
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(LibraryType libraryType = LibraryType.Purchase, LibraryResultsSorting sorting = default) =>
            SearchMotionLibraryAsync("", 0, null, libraryType, sorting);

        public bool IsSinglePublisherSearch() => _lastWasPublisherSearch;

        /// <summary>
        /// NbHits is the total across all pages, not just the current page; 0 before any search.
        /// </summary>
        public int GetSearchResultsCount() => _lastResults?.searchResponse.NbHits ?? 0;

        /// <summary>
        /// True only if some facet in the last search had at least one value; a filter of
        /// categories mapped to an empty list gives false.
        /// </summary>
        public bool AnyFacetFiltersSelected() => _lastResults?.searchFilterInput.filters?.Any(f => f.Value.Count > 0) ?? false;

        public void SetMotionLibrarySearchIndex(LibraryResultsSorting sortingType) => _sorting = sortingType;

        /// <summary>
        /// Clears only the search results; facets, newest motions and organizations stay.
        /// </summary>
        public void ClearSearch()
        {
            _lastResults = null;
            _lastWasPublisherSearch = false;
            motionLibraryAssetsSearchResult.Clear();
        }

        public Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets() => _facets;

        /// <summary>
        /// An unknown facet gets a fresh empty list that is not stored, so adding to it leaves
        /// _facets unchanged.
        /// </summary>
        public EventList<IMotionLibrarySearchParameter> GetSearchFacet(string facet) =>
            _facets.TryGetValue(facet, out var values) ? values : new EventList<IMotionLibrarySearchParameter>();

        /// <summary>
        /// Matches on the filter parameter name; null when the facet has no such value.
        /// </summary>
        public IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName) =>
            GetSearchFacet(categoryName).FirstOrDefault(p => p.GetFilterParameterName() == parameterName);

        /// <summary>The team library searches only the motions the team owns.</summary>
        private async Task<MotionLibrarySearch.LibrarySearchResults> SearchAndKeep(string query, int page, Dictionary<string, List<string>> filters,
            LibraryType libraryType, LibraryResultsSorting sorting)
        {
            _sorting = sorting;
            // Only LibraryType.Motion leaves the search unrestricted; any other type, the default
            // Purchase included, limits hits to _owned ids.
            List<string> owned = libraryType == LibraryType.Motion ? null : _owned.Select(a => a.Value).ToList();
            SearchResponse<MotionLibraryAssetHit> response = await Search(query, page, filters, owned, sorting, null);
            // The inputs are stored with the response so that AnyFacetFiltersSelected can inspect
            // the filters later.
            _lastResults = new MotionLibrarySearch.LibrarySearchResults(response, new SearchFilterInput { query = query, page = page, filters = filters }, sorting);
            Replace(motionLibraryAssetsSearchResult, response.Hits);
            onSearchResultsReturned?.Invoke(this, EventArgs.Empty);
            return _lastResults;
        }

        private Task<SearchResponse<MotionLibraryAssetHit>> Search(string query, int page, Dictionary<string, List<string>> filters, List<string> onlyIds,
            LibraryResultsSorting sorting, List<string> facets)
        {
            // Each inner list is ORed and the lists are ANDed: categories [Walk, Run] plus
            // publisher [p1] gives [[categories:Walk, categories:Run], [publisher:p1]], which
            // reads as (Walk or Run) and p1. Facets with empty value lists are dropped.
            var facetFilters = (filters ?? new Dictionary<string, List<string>>()).Where(f => f.Value.Count > 0)
                .Select(f => f.Value.Select(v => $"{f.Key}:{v}").ToList()).ToList();
            if (onlyIds != null)
                facetFilters.Add(onlyIds.Count == 0 ? new List<string> { "objectID:" } : onlyIds.Select(id => $"objectID:{id}").ToList());
            // NEW_FIRST uses the base index; any other sorting appends its lowercased name, so a
            // member named ABC queries base_abc.
            string index = sorting == LibraryResultsSorting.NEW_FIRST ? _indexName : $"{_indexName}_{sorting.ToString().ToLowerInvariant()}";
            // Facets is null on ordinary searches, so facet counts are fetched only by Load.
            return _searchClient.InitIndex(index).SearchAsync<MotionLibraryAssetHit>(new Query(query)
            {
                Page = page, HitsPerPage = HITS_PER_PAGE, FacetFilters = facetFilters, Facets = facets,
            });
        }

        private static void Replace(EventList<MotionLibraryAssetViewData> list, IEnumerable<MotionLibraryAssetHit> hits)
        {
            // Clearing first makes the list hold exactly the latest hits, each wrapped in a new
            // view-data object.
            list.Clear();
            list.AddRange(hits.Select(h => new MotionLibraryAssetViewData(h)));
        }

        #endregion

        #region Publishers and motions

        public List<RmpOrganization> GetOrganizations() => _organizations;

        /// <summary>
        /// Falls back to the id itself, so an unknown org42 is shown as org42.
        /// </summary>
        public string GetOrganizationName(string organizationId) => _organizations.FirstOrDefault(o => o.id == organizationId)?.name ?? organizationId;

        public string GetPublisherBanner(string org_id) => _downloader.GetPublisherBanner(org_id);

        public string GetPublisherLogo(string org_id) => _downloader.GetPublisherLogo(org_id);

        public async Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids)
        {
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetMotionAssets, new { ids });
            return response?.Data?["getMotionAssets"]?.ToObject<List<RmpMotionAsset>>() ?? new List<RmpMotionAsset>();
        }

        /// <summary>
        /// Built locally from the CDN base, with no backend call and no ownership check.
        /// </summary>
        public string GetMotionLibraryAssetAnimationPreviewUrl(AssetId asset_id) => $"{_cdnUrl}/motion/preview/{asset_id.Value}";

        #endregion

        #region Cart and purchases

        public async Task<float> GetCurrentFundsInAccountAsync()
        {
            // The cache is disabled so the balance is current; missing data yields 0, which cannot
            // be told apart from an empty balance.
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetTeamAccountBalance, new { team_id = _team.Value }, disable_cache: true);
            return response?.Data?["getTeamAccountBalance"]?.Value<float>() ?? 0f;
        }

        public EventList<MotionLibraryAssetViewData> GetCartData() => _cartData;

        public bool IsAssetInCart(MotionLibraryAssetViewData asset) => _cartData.Contains(asset);

        public bool IsCartEmpty() => _cartData.Count == 0;

        public int GetCartItemsCount() => _cartData.Count;

        /// <summary>
        /// All over an empty cart returns true.
        /// </summary>
        public bool AreAllCartItemsPurchased() => _cartData.All(IsAssetPurchased);

        public async Task AddAssetToCartAsync(MotionLibraryAssetViewData asset)
        {
            // A duplicate add returns without any backend call or event.
            if (IsAssetInCart(asset))
                return;
            // The cart is created on the first add and reused until checkout or ClearTeam.
            if (_cartId == null)
            {
                var cart = await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.CreateTeamCart, new { team_id = _team.Value }, true);
                _cartId = (string)cart.Data["createTeamCart"]["cart_id"];
            }
            await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.AddTeamCartItem,
                new { cart_id = _cartId, product_id = asset.molibAssetMetaData.asset_id.Value, team_id = _team.Value }, true);
            // Reached only if the mutation did not throw, so a failed add leaves the local cart
            // unchanged and raises no event.
            _cartData.Add(asset);
            onCartUpdated?.Invoke(this, new CartUpdatedEventArgs(CartEventType.ItemAdded, asset));
        }

        public async Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset)
        {
            // With no cart or an asset not in the cart, the call returns without doing anything.
            if (_cartId == null || !IsAssetInCart(asset))
                return;
            await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.RemoveCartItem, new { cart_id = _cartId, product_id = asset.molibAssetMetaData.asset_id.Value }, true);
            _cartData.Remove(asset);
            onCartUpdated?.Invoke(this, new CartUpdatedEventArgs(CartEventType.ItemRemoved, asset));
        }

        public async Task EmptyCart()
        {
            // Without a cart id no backend call is made, but the local cart is still cleared and
            // CartCleared is raised.
            if (_cartId != null)
                await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.EmptyCart, new { cart_id = _cartId }, true);
            _cartData.Clear();
            onCartUpdated?.Invoke(this, new CartUpdatedEventArgs(CartEventType.CartCleared, null));
        }

        /// <summary>Checks the cart out; the backend takes the price from the team balance, or refuses (the error is thrown).</summary>
        public async Task<RmpOrder> PurchaseAssetsInCartAsync()
        {
            if (IsCartEmpty())
                throw new InvalidOperationException("The cart is empty");
            // Sends the cart id and the client tag STUDIO; a refused checkout comes back as an
            // exception from the mutation.
            var response = await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.CheckoutV2,
                new { input = new RmpCheckoutInput { team_id = _team, cart_id = _cartId, client = "STUDIO" } }, true);
            RmpOrder order = response.Data["checkoutV2"].ToObject<RmpOrder>();
            // Ownership is updated and the cart emptied before the order is returned.
            OnCheckout(order);
            return order;
        }

        public bool IsAssetPurchased(MotionLibraryAssetViewData asset) => _owned.Contains(asset.molibAssetMetaData.asset_id);

        /// <summary>
        /// Checked in this order: an owned asset that was also downloaded reports Downloaded, and
        /// an owned asset still in the cart reports Purchased.
        /// </summary>
        public AssetState GetAssetState(MotionLibraryAssetViewData asset) =>
            _downloaded.Contains(asset.molibAssetMetaData.asset_id) ? AssetState.Downloaded
            : IsAssetPurchased(asset) ? AssetState.Purchased
            : IsAssetInCart(asset) ? AssetState.USER_IN_CART
            : AssetState.USER_DOES_NOT_OWN;

        private async Task LoadCart()
        {
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetUserTeamCart, new { team_id = _team.Value }, disable_cache: true);
            // Only a JSON object counts as a cart; null or missing data means no cart, so _cartId
            // becomes null.
            RmpCart cart = response?.Data?["getUserTeamCart"]?.Type == JTokenType.Object ? response.Data["getUserTeamCart"].ToObject<RmpCart>() : null;
            _cartId = cart?.cart_id;
            _cartData.Clear();
            foreach (RmpMotionAsset item in cart?.item_lines ?? new List<RmpMotionAsset>())
                _cartData.Add(new MotionLibraryAssetViewData(new MotionLibraryAssetHit { objectID = item.id.Value, title = item.title, fps = item.fps }));
        }

        private async Task LoadOwned()
        {
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.ListTeamItemEntitlements, new { team_id = _team.Value }, disable_cache: true);
            // Replaces the whole set; missing data leaves it empty.
            _owned.Clear();
            foreach (JToken item in response?.Data?["listTeamItemEntitlements"] as JArray ?? new JArray())
                _owned.Add(AssetId.FromString((string)item["item_id"]));
        }

        private void OnCheckout(RmpOrder order)
        {
            if (order?.item_lines == null)
                return;
            // Computed before the clear: the cart entries whose asset id appears among the order's
            // lines.
            List<MotionLibraryAssetViewData> purchased = _cartData.Where(a => order.item_lines.Any(i => i.id == a.molibAssetMetaData.asset_id)).ToList();
            // Every order line becomes owned, including lines that are not in the local cart.
            foreach (RmpMotionAsset item in order.item_lines)
                _owned.Add(item.id);
            // With the cart id gone, the next add creates a new cart.
            _cartId = null;
            _cartData.Clear();
            onTeamPurchaseCompleted?.Invoke(this, purchased);
            onTeamLibraryDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Downloads

        /// <summary>A motion's file: a free motion's by its own address, else the team's owned copy; null when neither is allowed.</summary>
        private async Task<byte[]> DownloadMotionFile(TeamId teamId, AssetId assetId)
        {
            // Tries the free-motion link first and asks for the team's owned copy only if that is
            // null.
            var free = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.DownloadFreeMotionAsset, new { id = assetId.Value });
            string url = free?.Data?["downloadFreeMotionAsset"]?.Value<string>();
            if (url == null)
            {
                var owned = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.DownloadTeamMotionAsset, new { team_id = teamId.Value, id = assetId.Value });
                url = owned?.Data?["downloadTeamMotionAsset"]?.Value<string>();
            }
            // Null when neither link exists, and then no request is made; GetByteArrayAsync throws
            // HttpRequestException on a non-success status.
            return url == null ? null : await s_httpClient.GetByteArrayAsync(url);
        }

        public async Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class
        {
            byte[] bytes = await DownloadMotionFile(teamId, assetId);
            // Null bytes give null whatever T is; byte[] is returned raw.
            if (bytes == null || typeof(T) == typeof(byte[]))
                return bytes as T;
            string text = System.Text.Encoding.UTF8.GetString(bytes);
            // Any T other than string is parsed as JSON, so a T of JObject reads the file as a
            // JSON object.
            return typeof(T) == typeof(string) ? text as T : JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>The motion's character clip, from the motion's world file (or its preview from the CDN).</summary>
        public async Task<CharacterClip> DownloadMotionLibraryAnimationAsync(AssetId asset_id, bool downloadPreview)
        {
            // A preview comes straight from the CDN; otherwise the current team's link rules
            // apply.
            byte[] bytes = downloadPreview
                ? await s_httpClient.GetByteArrayAsync(GetMotionLibraryAssetAnimationPreviewUrl(asset_id))
                : await DownloadMotionFile(_team, asset_id);
            if (bytes == null)
                return null;
            World world = WorldSerializer.DeserializeFromBytes(bytes);
            // The first CharacterClip across all clip players, or null if there is none.
            return world.clipPlayers.SelectMany(p => p.GetClips()).OfType<CharacterClip>().FirstOrDefault();
        }

        public async Task<bool> DownloadAssetFbx(AssetId assetId, string folderPath, string assetName, Action openFolderAction)
        {
            byte[] bytes = await DownloadMotionFile(_team, assetId);
            if (bytes == null)
                return false;
            // Creating an existing folder does nothing; WriteAllBytesAsync overwrites a file of
            // the same name, and the bytes are written unchanged.
            Directory.CreateDirectory(folderPath);
            await File.WriteAllBytesAsync(Path.Combine(folderPath, assetName + ".fbx"), bytes);
            // Marks the asset as downloaded before the event, so handlers see
            // AssetState.Downloaded.
            _downloaded.Add(assetId);
            onSelectionChanged?.Invoke(this, EventArgs.Empty);
            openFolderAction?.Invoke();
            return true;
        }

        public Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData) =>
            _downloader.DownloadMotionLibraryAssetThumbnailAsync(motionLibraryAssetViewData);

        #endregion

        public void ClearTeam()
        {
            // Unsubscribes only when a team is set, so calling this twice is harmless.
            if (_team != null)
            {
                _teamApi.Unsubscribe(MotionLibrarySchema.Subscriptions.OnCheckoutTeamCart(_team));
                _teamApi.Unsubscribe(MotionLibrarySchema.Subscriptions.OnTeamBalanceTopUp(_team));
            }
            _team = null;
            _cartId = null;
            _cartData.Clear();
            _owned.Clear();
            _downloaded.Clear();
            // Facets, organizations and the newest-motions list survive a team clear.
            ClearSearch();
        }

        /// <summary>
        /// Disposing is the same as ClearTeam; the instance stays usable for another
        /// InitializeAndLoad.
        /// </summary>
        public void Dispose() => ClearTeam();
    }
}
