/*
 * Works like the first What's New instancer but creates version two entries: the release list from
 * the info content config is bound once in Awake, and each entry is initialised with the logger
 * and tracking manager.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class WhatsNewEntriesInstancerV2 : SelectListEntryGenericInstancer<WhatsNewEntryV2>
    {
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            // Created before the data source is set, so entries made during SetDataSource already
            // get it.
            _logger = Logger.GetLogger<WhatsNewEntriesInstancerV2>().WithUnityContext(this);
            SetDataSource(new EventList<StudioReleaseInfo>(StudioInfoContentManager.Config.StudioReleasesInfo.GetReleases()));
        }

        protected override void OnEntryToBeCreated(WhatsNewEntryV2 entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.Initialize(_logger, _mixPanelTrackingManager);
        }
    }
}
