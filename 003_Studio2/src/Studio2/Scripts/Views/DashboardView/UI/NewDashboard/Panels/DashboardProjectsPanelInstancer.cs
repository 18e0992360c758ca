/*
 * Creates project entries for the dashboard projects panel and hands each one the services it
 * needs. A logger is created in Awake. Just before each entry is created, the username of the
 * entry's creator is resolved from the team data and the current user's id. That username is then
 * passed with the injected services into the entry's Initialize.
 */
using Assets.Studio2.Scripts.Managers;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels
{
    public class DashboardProjectsPanelInstancer : global::Studio2.Scripts.Models.EntryGenericInstancer<DashboardProjectEntry>
    {
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;
        
        private ILogger _logger;


        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardProjectsPanelInstancer>().WithUnityContext(this);
        }

        protected override void OnEntryToBeCreated(DashboardProjectEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // Dereferences _loginAPI.user, so a logged-in user is required whenever an entry is
            // created; the current user's id is passed alongside the creator id.
            var username = UiUtilities.GetUsername(entry.value.created_by, _teamAPI, _logger, _loginAPI.user.userId);

            entry.Initialize(_logger, _dashboardAPI, _teamAPI, _mixPanelTrackingManager, _internetConnectivityManager, _loginAPI.user, username);
        }
    }
}
