using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Entities.Persistence.Serializer;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using JalvorixSession.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>The motion library store over the backend's motion library operations: publishers, motions, the
    /// selected team's cart and balance, checkout (paid by the team balance) and downloads (free motions, or those
    /// the team is entitled to).</summary>
    public class MotionLibraryManager : IMotionLibraryManager
    {
        private static readonly HttpClient s_httpClient = new HttpClient();
        private readonly TeamApi _teamApi;
        private readonly ITeamAPI _teamAPI;
        private readonly ILibraryAssetDownloader _downloader;
        private List<RmpOrganization> _organizations = new List<RmpOrganization>();
        private RmpCart _cart;

        public MotionLibraryManager(TeamApi teamApi, ITeamAPI teamAPI, ILibraryAssetDownloader downloader)
        {
            _teamApi = teamApi;
            _teamAPI = teamAPI;
            _downloader = downloader;
        }

        private TeamId team => _teamAPI.selectedTeamId;

        /// <summary>Loads the publishers and the team's open cart.</summary>
        public async Task Initialize()
        {
            var organizations = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.ListOrganizations);
            _organizations = organizations?.Data?["listOrganizations"]?.ToObject<List<RmpOrganization>>() ?? new List<RmpOrganization>();
            var cart = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetUserTeamCart, new { team_id = team.Value }, disable_cache: true);
            _cart = cart?.Data?["getUserTeamCart"]?.Type == JTokenType.Object ? cart.Data["getUserTeamCart"].ToObject<RmpCart>() : null;
        }

        public List<RmpOrganization> GetOrganizations() => _organizations;

        public async Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids)
        {
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetMotionAssets, new { ids });
            return response?.Data?["getMotionAssets"]?.ToObject<List<RmpMotionAsset>>() ?? new List<RmpMotionAsset>();
        }

        public async Task<float> GetCurrentFundsInAccountAsync()
        {
            var response = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.GetTeamAccountBalance, new { team_id = team.Value }, disable_cache: true);
            return response?.Data?["getTeamAccountBalance"]?.Value<float>() ?? 0f;
        }

        public bool IsCartEmpty() => GetCartItemsCount() == 0;

        public int GetCartItemsCount() => _cart?.item_lines?.Count ?? 0;

        public async Task AddAssetToCartAsync(AssetId productId)
        {
            _cart ??= (await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.CreateTeamCart, new { team_id = team.Value }))?.Data?["createTeamCart"]?.ToObject<RmpCart>()
                      ?? throw new InvalidOperationException("No cart could be made");
            UpdateCart(await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.AddTeamCartItem,
                new { cart_id = _cart.cart_id, product_id = productId.Value, team_id = team.Value }, true), "addTeamCartItem");
        }

        public async Task EmptyCart()
        {
            if (_cart == null)
                return;
            UpdateCart(await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.EmptyCart, new { cart_id = _cart.cart_id }, true), "emptyCart");
        }

        /// <summary>Checks the cart out; the backend takes the price from the team balance, or refuses.</summary>
        public async Task<RmpOrder> PurchaseAssetsInCartAsync()
        {
            if (IsCartEmpty())
                throw new InvalidOperationException("The cart is empty");
            var response = await _teamApi.Mutation<JObject>(MotionLibrarySchema.Mutations.CheckoutV2,
                new { input = new RmpCheckoutInput { team_id = team, cart_id = _cart.cart_id, client = "STUDIO" } }, true);
            RmpOrder order = response?.Data?["checkoutV2"]?.ToObject<RmpOrder>();
            if (order != null)
                _cart = null;
            return order;
        }

        /// <summary>Downloads a motion: a free one by its own address, else through the team's entitlement.</summary>
        public async Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class
        {
            var free = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.DownloadFreeMotionAsset, new { id = assetId.Value });
            string url = free?.Data?["downloadFreeMotionAsset"]?.Value<string>();
            if (url == null)
            {
                var owned = await _teamApi.Query<JObject>(MotionLibrarySchema.Queries.DownloadTeamMotionAsset, new { team_id = teamId.Value, id = assetId.Value }, true);
                url = owned?.Data?["downloadTeamMotionAsset"]?.Value<string>();
            }
            if (url == null)
                return null;
            byte[] bytes = await s_httpClient.GetByteArrayAsync(url);
            if (typeof(T) == typeof(byte[]))
                return bytes as T;
            string json = System.Text.Encoding.UTF8.GetString(bytes);
            return typeof(T) == typeof(string) ? json as T : JsonConvert.DeserializeObject<T>(json);
        }

        public string GetPublisherBanner(string org_id) => _downloader.GetPublisherBanner(org_id);

        public string GetPublisherLogo(string org_id) => _downloader.GetPublisherLogo(org_id);

        public void ClearTeam() => _cart = null;

        private void UpdateCart(GraphQL.GraphQLResponse<JObject> response, string field)
        {
            RmpCart cart = response?.Data?[field]?.ToObject<RmpCart>();
            if (cart != null)
                _cart = cart;
        }

        public void Dispose() => ClearTeam();
    }
}
