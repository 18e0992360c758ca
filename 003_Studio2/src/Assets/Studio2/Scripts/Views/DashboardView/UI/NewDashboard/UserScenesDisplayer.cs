/*
 * Identifies which of the user panel's two sub-panels is shown.
 */
namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public enum UserPanelSubPanelsEnum
    {
        MAIN_PANEL = 0,
        TEAM_SELECTION_PANEL = 1
    }
}
