/*
 * Builds team CDN addresses for motion thumbnails and for publisher banners and logos from the
 * configured environment. It also downloads files as byte arrays through one shared HttpClient.
 * The thumbnail download goes through DownloadFileFromUrlAsync without authentication. The banner
 * and logo methods only return an address and fetch nothing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.auth;
using JalvorixSession.Interfaces;
using JalvorixSession.models;

namespace StudioRuntimes.Utilities
{
    /// <summary>Motion library images from the team CDN; an authenticated download carries the user's token.</summary>
    public class LibraryAssetDownloader : ILibraryAssetDownloader
    {
        /// <summary>
        /// One client serves every instance and every call, so requests reuse its connections
        /// instead of opening a new client per download.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();
        private readonly AuthEnvironment _environment;
        /// <summary>
        /// Called at send time on each authenticated request, so the header carries the token
        /// current at that moment rather than one captured at construction.
        /// </summary>
        private readonly System.Func<string> _authToken;

        public LibraryAssetDownloader(AuthEnvironment environment, System.Func<string> authToken)
        {
            _environment = environment;
            _authToken = authToken;
        }

        public Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData) =>
            DownloadFileFromUrlAsync($"{JalvorixUrls.GetTeamCdnUrl(_environment)}/motion/thumbnail/{motionLibraryAssetViewData.molibAssetMetaData.asset_id.Value}", false);

        public string GetPublisherBanner(string organizationId) => $"{JalvorixUrls.GetTeamCdnUrl(_environment)}/publisher/{organizationId}/banner";

        public string GetPublisherLogo(string organizationId) => $"{JalvorixUrls.GetTeamCdnUrl(_environment)}/publisher/{organizationId}/logo";

        public async Task<byte[]> DownloadFileFromUrlAsync(string url, bool useAuthentication)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (useAuthentication)
                request.Headers.Authorization = new AuthenticationHeaderValue(_authToken());
            using HttpResponseMessage response = await s_httpClient.SendAsync(request);
            // A non-success status yields null instead of an exception, so callers must check for
            // null. Failures inside SendAsync itself, such as a network error, still propagate as
            // exceptions.
            return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
        }
    }
}
