/*
 * Two enums: dashboard actions (create, copy, edit) and asset kinds (project, scene).
 */
namespace Assets.Studio2.Scripts.Views.UI.DashboardView.UI
{
    public enum ActionType
    {
        CREATE,
        COPY,
        EDIT
    }

    public enum DashboardAssetTypes
    {
        PROJECT,
        SCENE
    }
}
