/*
 * Feeds the dashboard's promo tiles from the info manager into a list-entry instancer. In Awake, a
 * local linked list is tied to the info manager's promo tile list and becomes the instancer's data
 * source. Each tile the instancer then creates is given the shared logger and the tracking manager
 * before use.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using GarmeDor.models;
using Serilog;
using ILogger = Serilog.ILogger;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using IInfoManager = StudioRuntimes.Managers.IInfoManager;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardHomePromoTilesInstancer : SelectListEntryGenericInstancer<DashboardHomePromoTile>
    {
        [StudioInject(StudioInjectionKey.IInfoManager)]
        private readonly IInfoManager _infoManager;
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        private readonly LinkedEventList<RmpPromoTile> _promoTiles = new LinkedEventList<RmpPromoTile>();
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<DashboardHomePromoTilesInstancer>().WithUnityContext(this);
            _promoTiles.LinkTo(_infoManager.PromoTiles);
            SetDataSource(_promoTiles);
        }

        protected override void OnEntryToBeCreated(DashboardHomePromoTile entry)
        {
            base.OnEntryToBeCreated(entry);
            // Relies on Awake having run first, because the logger passed here is only built
            // there.
            entry.Initialize(_logger, _mixPanelTrackingManager);
        }
    }
}
