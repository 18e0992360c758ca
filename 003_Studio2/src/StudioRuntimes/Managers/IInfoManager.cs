using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;

namespace StudioRuntimes.Managers
{
    /// <summary>Promo tiles and release information shown on the dashboard.</summary>
    public interface IInfoManager
    {
        EventList<RmpPromoTile> PromoTiles { get; }
        /// <summary>
        /// Both downloads return raw image bytes for the caller to decode.
        /// </summary>
        Task<byte[]> DownloadPromoTileImage(RmpPromoTile promoTile);
        Task<byte[]> DownloadReleaseInfoImage(IVersionInfo versionInfo);
    }
}
