/*
 * One selectable release in the What's New list, showing its title, description and optional
 * image, and opening its link on request.
 */
using Assets.Studio2.Scripts.Managers;
using Flurl.Util;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.InfoContent;
using UnityEngine;
using Application = UnityEngine.Application;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class WhatsNewEntry : SelectedListDataViewEntryWithProperty<StudioReleaseInfo>
    {
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private ILogger _logger;
        /// <summary>
        /// Must run before OpenLink, which uses the tracking manager set here; the instancer calls
        /// it when the entry is created.
        /// </summary>
        public void Initialize(ILogger logger, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _logger = logger.ForContext<WhatsNewEntry>().WithUnityContext(this);
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }

        public override string displayName => value.GetEntryTitle();

        public string Description => value.Description;

        public bool HasImage => value.Image != null;

        public Sprite Image => value.Image;

        public void OpenLink()
        {
            // Opens the link first, then records the click with the release version and the URL as
            // an invariant-culture string.
            Application.OpenURL(value.GetLinkUrl());
            _mixPanelTrackingManager.TrackWhatsNewEntryClicked(value.Version, value.GetLinkUrl().ToInvariantString());
        }
    }
}
