using System.Threading.Tasks;

namespace JalvorixSession.Interfaces
{
    /// <summary>Images and files of the motion library: publisher banners and logos, and any file by its address.</summary>
    public interface ILibraryAssetDownloader
    {
        string GetPublisherBanner(string organizationId);
        string GetPublisherLogo(string organizationId);
        Task<byte[]> DownloadFileFromUrlAsync(string url, bool useAuthentication);
    }
}
