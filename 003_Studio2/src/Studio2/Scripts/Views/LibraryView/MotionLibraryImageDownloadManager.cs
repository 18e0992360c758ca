/*
 * Downloads library thumbnails and publisher banner and logo images through a static downloader,
 * turns the bytes into textures, and keeps them in two static caches: thumbnails keyed by asset
 * id, publisher images keyed by URL. SetAssetDownloader has to run before any request, because
 * every download goes through that field. A cache hit returns the stored texture without
 * downloading. Dispose destroys every cached texture and empties both caches. Textures fetched
 * with saveToCache false are never stored, so the caller owns them.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor.models;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
    /// <summary>
    /// This class is responsible for downloading and caching library assets. It will download and cache the thumbnails and the publisher images.
    /// </summary>
    public static class MotionLibraryImageDownloadManager
    {
        /// <summary>
        /// Static, so every caller shares these entries, and they stay until Dispose runs.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> motionLibraryPreviewImages = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Texture2D> libraryPublisherImageAssetsCache = new Dictionary<string, Texture2D>();
        private static ILibraryAssetDownloader libraryAssetDownloader = null!;
        
        public static void SetAssetDownloader(ILibraryAssetDownloader motionlibraryAssetDownloader)
        {
            libraryAssetDownloader = motionlibraryAssetDownloader;
        }

        /// <summary>
        /// Should be called on Monobehaviour OnDestroy.
        /// </summary>
        public static void Dispose()
        {
            DestroyAndClearTextureDictionaries(new List<Dictionary<string, Texture2D>> { motionLibraryPreviewImages, libraryPublisherImageAssetsCache });
        }

        public static async Task<Texture2D?> GetLibraryThumbnailFromUrl(MotionLibraryAssetViewData assetViewData, bool saveToCache)
        {
            var currentTypeCache = motionLibraryPreviewImages;
            // With no asset id there is no cache key, so the method returns null without
            // downloading.
            var currentAssetId = assetViewData.molibAssetMetaData.asset_id?.Value;

            if (currentAssetId == null)
            {
                return null;
            }

            if (currentTypeCache.ContainsKey(currentAssetId))
            {
                return currentTypeCache[currentAssetId];
            }

            Texture2D? newTexture = null;

            // The cache check happens before this await, so two overlapping requests for the same
            // id can both download. The guard below then keeps the first texture in the cache, and
            // the later one is only returned to its caller.
            var bytes = await GetMotionLibraryThumbnail(assetViewData);
            if (bytes != null)
            {
                // A 1x1 placeholder that LoadImage resizes to the decoded image's dimensions.
                // Clamp stops the edge pixels from wrapping around when the texture is sampled
                // near its borders.
                newTexture = new Texture2D(1, 1) { wrapMode = TextureWrapMode.Clamp };

                ImageConversion.LoadImage(newTexture, bytes);

                // Safety, but in theory adding should never fail
                if (saveToCache && !currentTypeCache.ContainsKey(currentAssetId))
                {
                    currentTypeCache.Add(currentAssetId, newTexture);
                }
            }

            // Null when the downloader returned no bytes.
            return newTexture;
        }

        private static Task<byte[]?> GetMotionLibraryThumbnail(MotionLibraryAssetViewData assetViewData)
        {
            return libraryAssetDownloader?.DownloadMotionLibraryAssetThumbnailAsync(assetViewData);
        }

        public static async Task<Texture2D?> GetPublisherHeroImage(RmpOrganization publisher)
        {
            // The banner is fetched with authentication and the logo below without it. Both are
            // cached under their URL.
            return await GetImageAssetFromUrl(libraryAssetDownloader.GetPublisherBanner(publisher.id), true, true);
        }

        public static async Task<Texture2D?> GetPublisherLogo(RmpOrganization publisher)
        {
            return await GetImageAssetFromUrl(libraryAssetDownloader.GetPublisherLogo(publisher.id), true);
        }

        private static async Task<Texture2D> GetImageAssetFromUrl(string imageUrl, bool saveToCache,
                                                                  bool useAuthentication = false)
        {
            // Keyed by URL, so two publishers that resolve to the same URL share one texture.
            if (libraryPublisherImageAssetsCache.ContainsKey(imageUrl))
            {
                return libraryPublisherImageAssetsCache[imageUrl];
            }

            // When no bytes come back, no texture is created and nothing is cached.
            byte[]? bytes = await libraryAssetDownloader.DownloadFileFromUrlAsync(imageUrl, useAuthentication);
            if (bytes == null)
            {
                return null!;
            }

            Texture2D tmpTexture = new Texture2D(1, 1) { wrapMode = TextureWrapMode.Clamp } ;
            ImageConversion.LoadImage(tmpTexture, bytes);

            if (saveToCache && !libraryPublisherImageAssetsCache.ContainsKey(imageUrl))
            {
                libraryPublisherImageAssetsCache.Add(imageUrl, tmpTexture);
            }
            return tmpTexture;
        }

        private static void DestroyAndClearTextureDictionaries(List<Dictionary<string, Texture2D>> dictionaries)
        {
            foreach (Dictionary<string, Texture2D> dictionary in dictionaries)
            {
                DestroyAndClearTextureDictionary(dictionary);
            }
        }

        private static void DestroyAndClearTextureDictionary(Dictionary<string, Texture2D> dictionary)
        {
            foreach (var texture in dictionary.Values)
            {
                // Textures are Unity objects, so clearing the dictionary alone would leave them in
                // memory. Each one is destroyed before the clear.
                Object.Destroy(texture);
            }
            dictionary.Clear();
        }
    }
}
