/*
 * Declares the motion library as callers see it: faceted searches whose hits land in the two
 * EventLists, publisher lookups, a team cart with checkout, per-asset state and downloads. Events
 * report new results, cart changes, purchases, library updates and balance top-ups. In
 * MotionLibraryManager, InitializeAndLoad has to start before any cart, balance or download call,
 * because those calls read the team it sets; ClearTeam undoes that.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using EntityTypes.MotionLibrary;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using TeamSearch;

namespace JalvorixSession.Interfaces
{
    /// <summary>The motion library: search with facets, publishers, the team's cart, checkout, owned motions and downloads.</summary>
    public interface IMotionLibraryManager : IDisposable
    {
        event EventHandler onSearchResultsReturned;
        event EventHandler onMotionLibrarySearchInitialized;
        event EventHandler onSelectionChanged;
        event EventHandler<CartUpdatedEventArgs> onCartUpdated;
        event EventHandler onTeamLibraryDataUpdated;
        event EventHandler onTeamBalanceTopUp;
        event EventHandler<List<MotionLibraryAssetViewData>> onTeamPurchaseCompleted;

        EventList<MotionLibraryAssetViewData> motionLibraryAssetsSearchResult { get; }
        EventList<MotionLibraryAssetViewData> motionLibraryNewestAssets { get; }

        Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor);
        void ClearSearch();
        void ClearTeam();

        Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets();
        EventList<IMotionLibrarySearchParameter> GetSearchFacet(string facet);
        IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName);
        bool IsSinglePublisherSearch();
        int GetSearchResultsCount();
        bool AnyFacetFiltersSelected();
        void SetMotionLibrarySearchIndex(LibraryResultsSorting sortingType);
        /// <summary>
        /// page counts whole pages of results starting at 0; filters map a facet name to values,
        /// and a facet with an empty value list adds no filter.
        /// </summary>
        Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0, Dictionary<string, List<string>> filters = null,
            LibraryType libraryType = LibraryType.Purchase, LibraryResultsSorting sorting = default);
        Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificCategoryAsync(string categoryName, LibraryType libraryType = LibraryType.Purchase,
            LibraryResultsSorting sorting = default);
        Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificPublisherAsync(string publisherId, LibraryType libraryType = LibraryType.Purchase,
            LibraryResultsSorting sorting = default);
        Task<MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(LibraryType libraryType = LibraryType.Purchase, LibraryResultsSorting sorting = default);

        List<RmpOrganization> GetOrganizations();
        string GetOrganizationName(string organizationId);
        string GetPublisherBanner(string org_id);
        string GetPublisherLogo(string org_id);
        Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids);
        string GetMotionLibraryAssetAnimationPreviewUrl(AssetId asset_id);

        Task<float> GetCurrentFundsInAccountAsync();
        EventList<MotionLibraryAssetViewData> GetCartData();
        bool IsAssetInCart(MotionLibraryAssetViewData asset);
        bool IsCartEmpty();
        int GetCartItemsCount();
        bool AreAllCartItemsPurchased();
        Task AddAssetToCartAsync(MotionLibraryAssetViewData asset);
        Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset);
        Task EmptyCart();
        /// <summary>
        /// Throws when the cart is empty; on success the order's items become owned and the local
        /// cart is cleared.
        /// </summary>
        Task<RmpOrder> PurchaseAssetsInCartAsync();
        bool IsAssetPurchased(MotionLibraryAssetViewData asset);
        /// <summary>
        /// In MotionLibraryManager the order of precedence is downloaded, then purchased, then in
        /// cart, else not owned.
        /// </summary>
        AssetState GetAssetState(MotionLibraryAssetViewData asset);

        /// <summary>
        /// A T of byte[] gives the raw file, string gives its UTF-8 text, and any other class gives
        /// a JSON-deserialized object; the result is null when no download link is available.
        /// </summary>
        Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class;
        Task<Entities.Animation.CharacterClip> DownloadMotionLibraryAnimationAsync(AssetId asset_id, bool downloadPreview);
        /// <summary>
        /// Returns false when no download link is available; otherwise writes assetName.fbx into
        /// folderPath, then calls openFolderAction.
        /// </summary>
        Task<bool> DownloadAssetFbx(AssetId assetId, string folderPath, string assetName, Action openFolderAction);
        Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData);
    }
}
