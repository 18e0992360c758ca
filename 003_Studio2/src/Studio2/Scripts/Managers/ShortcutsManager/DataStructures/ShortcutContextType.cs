/*
 * None aliases Undefined at 0. The explicit values leave gaps, so SceneContext is 4 and Global
 * ends up at 9.
 */
namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures {
    public enum ShortcutContextType {
        Undefined,
        None = Undefined,
        DashboardContext,
        DashboardAssetsViewContext,
        SceneContext = 4,
        LiveViewContext,
        ClipViewContext,
        DashboardAssetViewContext = 8,
        Global
    }
}
