using System.Threading.Tasks;
using JalvorixSession.models;

namespace JalvorixSession.Interfaces
{
    /// <summary>Images and files of the motion library: thumbnails, publisher banners and logos, any file by address.</summary>
    public interface ILibraryAssetDownloader
    {
        Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData);
        string GetPublisherBanner(string organizationId);
        string GetPublisherLogo(string organizationId);
        Task<byte[]> DownloadFileFromUrlAsync(string url, bool useAuthentication);
    }
}
