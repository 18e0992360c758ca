/*
 * Implements IMotionLibraryManager with no search service behind it, answering a few calls
 * locally. The constructor fills one list with a single placeholder asset, and both the
 * search-results and newest-assets properties expose that same list. SearchMotionLibraryAsync logs
 * the request, raises onSearchResultsReturned and returns an already completed task that wraps an
 * empty Algolia response, leaving the placeholder list untouched. GetOrganizations returns an
 * empty list. Facet, cart, purchase and download calls throw NotImplementedException, as does
 * subscribing to the selection, cart and team events.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using EntityMathematics;
using EntityTypes.MotionLibrary;
using Newtonsoft.Json;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using TeamSearch.models;
using Unity.Mathematics;

namespace Studio2.Scripts.Managers.Standalone
{
    public class MotionLibraryManagerDummy : IMotionLibraryManager
    {
        /// <summary>
        /// Returns the same instance as motionLibraryNewestAssets, so a change made through one
        /// property shows up in the other.
        /// </summary>
        public EventList<MotionLibraryAssetViewData> motionLibraryAssetsSearchResult => dummyAvailablePublicMotionLibraryAssets;
        public EventList<MotionLibraryAssetViewData> motionLibraryNewestAssets => dummyAvailablePublicMotionLibraryAssets;
        /// <summary>
        /// Filled once in the constructor and not changed anywhere else in this class, so it holds
        /// exactly one placeholder asset unless a caller edits it through a property.
        /// </summary>
        private EventList<MotionLibraryAssetViewData> dummyAvailablePublicMotionLibraryAssets = new EventList<MotionLibraryAssetViewData>();

        /// <summary>
        /// Only SearchMotionLibraryAsync writes to this logger.
        /// </summary>
        private Serilog.ILogger _logger;

        /// <summary>
        /// Raised synchronously inside SearchMotionLibraryAsync, before the result task is handed
        /// back.
        /// </summary>
        public event EventHandler onSearchResultsReturned;
        /// <summary>
        /// Raised only from the constructor, after the placeholder asset has been added.
        /// </summary>
        public event EventHandler onMotionLibrarySearchInitialized;

        /// <summary>
        /// This class is used to the Motion Library Manager for Standalone builds.
        /// Right now it just mocks up a few calls.
        /// </summary>
        public MotionLibraryManagerDummy()
        {
            // Set first so the logger exists before any other member can run.
            _logger = Logger.GetLogger<MotionLibraryManagerDummy>();
            // Each manager instance gets its own placeholder; a second instance builds a separate
            // object.
            dummyAvailablePublicMotionLibraryAssets.Add(CreateMotionLibraryAssetViewData());
            onMotionLibrarySearchInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new placeholder on every call; all arguments are fixed except the two
        /// timestamps.
        /// </summary>
        public MotionLibraryAssetViewData CreateMotionLibraryAssetViewData()
        {
            // Both timestamps come from separate DateTime.Now reads converted to OLE Automation
            // dates, so the two values can differ by a tiny fraction of a day.
            return new MotionLibraryAssetViewData(new MotionLibraryAssetHit(
                "randomId",
                "randomTitle", 
                null, 
                new List<string>(){"category1, category2"}, 
                null, 
                "randomPublisher",
                "Male",
                false,
                "Free",
                0, 
                0, 
                60, 
                null,
                0, 
                100, 
                DateTime.Now.ToOADate(),
                DateTime.Now.ToOADate())
            );
        }

        public Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets()
        {
            throw new NotImplementedException();
        }

        public EventList<IMotionLibrarySearchParameter> GetSearchFacet(string facet)
        {
            throw new NotImplementedException();
        }

        public IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public bool IsSinglePublisherSearch()
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificCategoryAsync(string categoryName,
            LibraryType libraryType = LibraryType.Purchase,
            TeamSearch.LibraryResultsSorting sorting = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A fresh empty list on each call, so callers see no organizations, and anything they add
        /// to it is not kept.
        /// </summary>
        public List<RmpOrganization> GetOrganizations()
        {
            return new List<RmpOrganization>();
        }

        public Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class
        {
            throw new NotImplementedException();
        }

        public Task<Entities.Animation.CharacterClip> DownloadMotionLibraryAnimationAsync(AssetId asset_id, bool downloadPreview)
        {
            throw new NotImplementedException();
        }

        public Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only query and page reach the log. The filters, libraryType and sorting arguments do not
        /// affect the result.
        /// </summary>
        public Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0, Dictionary<string, List<string>> filters = null,
            LibraryType libraryType = LibraryType.Purchase,
            TeamSearch.LibraryResultsSorting sorting = default)
        {
            _logger.Information($"Requested Motion Library Search for \"{query}\" and page {page}");

            // Built with its default constructor and never filled, so the results carry none of
            // the placeholder assets.
            Algolia.Search.Models.Search.SearchResponse<MotionLibraryAssetHit> SearchResponse =
                new Algolia.Search.Models.Search.SearchResponse<MotionLibraryAssetHit>();

            // Handlers run before the caller can await the task, so a handler that reads results
            // must not expect this call's return value yet.
            onSearchResultsReturned?.Invoke(this, EventArgs.Empty);
            // Task.FromResult gives an already completed task, so awaiting it never yields. The
            // sorting argument is replaced by the default value.
            return Task.FromResult(new MotionLibrarySearch.LibrarySearchResults(SearchResponse, null, default(TeamSearch.LibraryResultsSorting)));
        }

        public string GetPublisherBanner(string org_id)
        {
            throw new NotImplementedException();
        }

        public string GetPublisherLogo(string org_id)
        {
            throw new NotImplementedException();
        }

        public string GetMotionLibraryAssetAnimationPreviewUrl(AssetId asset_id)
        {
            throw new NotImplementedException();
        }

        public void ClearSearch()
        {
            throw new NotImplementedException();
        }

        public void ClearTeam()
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificPublisherAsync(string publisherId, LibraryType libraryType = LibraryType.Purchase,
            TeamSearch.LibraryResultsSorting sorting = default)
        {
            throw new NotImplementedException();
        }

        public Task<float> GetCurrentFundsInAccountAsync()
        {
            throw new NotImplementedException();
        }

        public EventList<MotionLibraryAssetViewData> GetCartData()
        {
            throw new NotImplementedException();
        }

        public bool IsAssetInCart(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public bool IsCartEmpty()
        {
            throw new NotImplementedException();
        }

        public int GetCartItemsCount()
        {
            throw new NotImplementedException();
        }

        public Task<RmpOrder> PurchaseAssetsInCartAsync()
        {
            throw new NotImplementedException();
        }

        public Task EmptyCart()
        {
            throw new NotImplementedException();
        }

        public Task AddAssetToCartAsync(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IMotionLibraryManager reference and
        /// not through this class type.
        /// </summary>
        string IMotionLibraryManager.GetOrganizationName(string organizationId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Explicit interface member, so it is callable only through an IMotionLibraryManager
        /// reference.
        /// </summary>
        bool IMotionLibraryManager.IsAssetPurchased(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public AssetState GetAssetState(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public Task<bool> DownloadAssetFbx(AssetId assetId, string folderPath, string assetName, Action openFolderAction)
        {
            throw new NotImplementedException();
        }

        public Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(
            LibraryType libraryType = LibraryType.Purchase,
            TeamSearch.LibraryResultsSorting sorting = default)
        {
            throw new NotImplementedException();
        }

        public int GetSearchResultsCount()
        {
            throw new NotImplementedException();
        }

        public bool AnyFacetFiltersSelected()
        {
            throw new NotImplementedException();
        }

        public void SetMotionLibrarySearchIndex(TeamSearch.LibraryResultsSorting sortingType)
        {
            throw new NotImplementedException();
        }

        public bool AreAllCartItemsPurchased()
        {
            throw new NotImplementedException();
        }

        public Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor)
        {
            throw new NotImplementedException();
        }

        public event EventHandler onSelectionChanged
        {
            add
            {
                throw new NotImplementedException();
            }
            // An empty remover means unsubscribing never throws, even though subscribing does.
            remove
            {
            }
        }

        public event EventHandler<CartUpdatedEventArgs> onCartUpdated
        {
            add
            {
                throw new NotImplementedException();
            }
            remove
            {
            }
        }

        /// <summary>
        /// Explicit interface event, so subscribing needs an IMotionLibraryManager reference; the
        /// add accessor then throws.
        /// </summary>
        event EventHandler IMotionLibraryManager.onTeamLibraryDataUpdated
        {
            add
            {
                throw new NotImplementedException();
            }
            remove
            {
            }
        }

        event EventHandler IMotionLibraryManager.onTeamBalanceTopUp
        {
            add
            {
                throw new NotImplementedException();
            }
            remove
            {
            }
        }

        event EventHandler<List<MotionLibraryAssetViewData>> IMotionLibraryManager.onTeamPurchaseCompleted
        {
            add
            {
                throw new NotImplementedException();
            }
            remove
            {
            }
        }
    }
}
