/*
 * Builds the What's New list once in Awake from the release info in the info content config, and
 * gives each created entry the logger and tracking manager it needs for link clicks.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.InfoContent;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger =Entities.Abstractions.Helper.Logger;
namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class WhatsNewEntriesInstancer : SelectListEntryGenericInstancer<WhatsNewEntry>
    {
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            // Assigned before SetDataSource, so any entry created while the data source is set
            // already receives it.
            _logger = Logger.GetLogger<WhatsNewEntriesInstancer>().WithUnityContext(this);
            SetDataSource(new EventList<StudioReleaseInfo>(StudioInfoContentManager.Config.StudioReleasesInfo.GetReleases()));
        }

        protected override void OnEntryToBeCreated(WhatsNewEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.Initialize(_logger, _mixPanelTrackingManager);
        }
    }
}
