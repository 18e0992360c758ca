/*
 * Opens the shared create/update asset floating panel in scene-creation mode for the logged-in
 * user, with no existing scene and no project given.
 */
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.Login;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardNewSceneTile : InjectableMonoBehaviour
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private ILoginAPI loginAPI;

        public void OpenCreateNewScenePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(ActionType.CREATE, loginAPI.user, null);
        }
    }
}
