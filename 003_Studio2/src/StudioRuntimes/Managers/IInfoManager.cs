using System.Threading.Tasks;
using GarmeDor.models;

namespace StudioRuntimes.Managers
{
    /// <summary>Promo tiles and release information shown on the dashboard.</summary>
    public interface IInfoManager
    {
        Task<byte[]> DownloadPromoTileImage(RmpPromoTile promoTile);
        Task<byte[]> DownloadReleaseInfoImage(IVersionInfo versionInfo);
    }
}
