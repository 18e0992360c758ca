using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace JalvorixSession.Interfaces
{
    /// <summary>The motion library store: publishers, motions, the team's cart, checkout and downloads.</summary>
    public interface IMotionLibraryManager : IDisposable
    {
        List<RmpOrganization> GetOrganizations();
        Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids);
        Task<float> GetCurrentFundsInAccountAsync();
        bool IsCartEmpty();
        int GetCartItemsCount();
        Task EmptyCart();
        Task<RmpOrder> PurchaseAssetsInCartAsync();
        Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class;
        string GetPublisherBanner(string org_id);
        string GetPublisherLogo(string org_id);
        void ClearTeam();
    }
}
