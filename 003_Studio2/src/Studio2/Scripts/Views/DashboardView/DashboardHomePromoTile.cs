/*
 * Promotional tile on the dashboard home. Initialize stores a logger and a tracking manager, then
 * loads the tile image: it is downloaded when ImageUrl is a valid url and otherwise loaded as a
 * local fallback sprite. ShowFallbackThumbnail starts true and flips to false only once a sprite
 * lands on the image. RequestSelect opens the tile's link in the browser or as a deeplink,
 * depending on its link type, and records the click. Errors are logged and clicks tracked through
 * null-conditional calls on fields set in Initialize, so both are silently skipped if Initialize
 * has not run.
 */
using System;
using Assets.Studio2.Scripts.Models;
using Studio2.Scripts.Models;
using Studio2.Scripts.Managers;
using GarmeDor.models;
using StudioRuntimes.Utilities;
using System.Threading.Tasks;
using Studio2.Scripts.FilteredEventLists;
using UnityEngine;
using Studio2.Scripts.Utilities;
using UnityEngine.UI;
using Entities.Abstractions.Helper;
using Assets.Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// Used to display a promotional tile on the dashboard home
    public class DashboardHomePromoTile : SelectedListDataViewEntryWithProperty<RmpPromoTile>
    {

        [SerializeField]
        private Image _tileImage;

        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private Serilog.ILogger _logger;

        public bool ShowFallbackThumbnail {get; private set;} = true;

        /// <summary>
        /// Being async void, this cannot be awaited by the caller, and an exception from
        /// LoadAndSetImage, such as the missing-image one, is not delivered to the caller.
        /// </summary>
        public async void Initialize(Serilog.ILogger logger, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _logger = logger.ForContext<DashboardHomePromoTile>().WithUnityContext(this);
            _mixPanelTrackingManager = mixPanelTrackingManager;
            await LoadAndSetImage();
        }

        /// Uses ImageUrl of the tile and tries to download the image,
        /// or loads a fallback sprite when it is not a valid url. If an
        /// image is found, it replaces the fallback thumbnail.
        private async Task LoadAndSetImage()
        {
            if (_tileImage == null)
            {
                throw new InvalidOperationException("_tileImage is not set");
            }

            // Stays null when the download returns null; the image's sprite is then cleared below
            // and ShowFallbackThumbnail keeps its previous value.
            Sprite imageSprite = null;

            if (UiUtilities.IsValidUrl(value.ImageUrl))
            {
                //image taken from the internet

                Texture2D thumbnailTexture = await StudioUIManager.DownloadPromoTileImage(value);
                if (thumbnailTexture != null)
                {
                    imageSprite = Sprite.Create(thumbnailTexture,
                        new Rect(0, 0, thumbnailTexture.width, thumbnailTexture.height), Vector2.zero);
                }
            }
            else
            {
                //default fallback icon
                imageSprite = StudioUIManager.LoadFallbackSprite(value.ImageUrl);
            }

            if (_tileImage != null)
            {
                _tileImage.sprite = imageSprite;
            }

            // Only a non-null sprite makes the image visible at full white and clears the fallback
            // flag, so a failed download leaves the fallback showing.
            if (_tileImage != null && _tileImage.sprite != null)
            {
                _tileImage.preserveAspect = true;
                _tileImage.color = Color.white;
                ShowFallbackThumbnail = false;
            }
            RaiseOnValueChanged();
        }

        public override string displayName => value.Title;
        public string Subtitle => value.Category;

        public bool HasLink => !string.IsNullOrWhiteSpace(value.Link);

        /// <summary>
        /// The base selection runs first, so a tile without a link is still selected even though
        /// nothing is opened or tracked.
        /// </summary>
        public override void RequestSelect()
        {
            base.RequestSelect();
            if (string.IsNullOrWhiteSpace(value.Link))
            {
                return;
            }

            // The link type decides how the link opens; any type other than the two handled throws
            // NotImplementedException carrying the type's name.
            switch (InfoManagerHelper.GetLinkType(value))
            {
                case RmpPromoTileLinkTypes.ExternalWebsite:
                    // An external link that fails the url check is logged and the method returns
                    // before tracking, so invalid links are never counted as clicks.
                    if (!UiUtilities.IsValidUrl(value.Link))
                    {
                        _logger?.Error("LinkURL value is not a valid http/https url: {Link}", value.Link);
                        return;
                    }
                    Application.OpenURL(value.Link);
                    break;
                case RmpPromoTileLinkTypes.Deeplink:
                    DeeplinkHelper.OpenDeeplink(value);
                    break;
                default:
                    throw new NotImplementedException(InfoManagerHelper.GetLinkType(value).ToString());
            }
            
            // Reached only after the link was opened, so tracking records the tile name and link
            // of successful opens.
            if (!string.IsNullOrWhiteSpace(value.Link))
            {
                _mixPanelTrackingManager?.TrackDashboardHomePromoTileClicked(value.Name, value.Link); 
            }
        }
    }
}
