/*
 * Presenter contract for the scene outliner: selecting, renaming, double clicking and opening
 * context menus on items, creating folders, adding actors, opening the import character panel and
 * syncing. CreateFolder returns a Task that callers can await, and every other member returns
 * void.
 */
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Assets.Studio2.Scripts.Views.SceneView;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using System.Threading.Tasks;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    public interface ISceneOutlinerPresenter : IPresenter<ISceneOutlinerPresenter, ISceneOutlinerView> {
        public void TeardownPresenter();
        public void RenameEntryRequest(RenameEntryArgs renameEntryArgs);
        public void SelectSceneOutlinerItem(ISceneOutlinerItem item);
        public void ExportPanelVisibilityStateChanged(bool isExportPanelOpen);
        public void ExitClipView();

        public Task CreateFolder(string folderName);

        public void RequestContextMenu(ISceneOutlinerItem sceneOutlinerItem);
        public void DoubleClickEntry(ISceneOutlinerItem sceneOutlinerItem);

        public void RequestAddActor(FloatingPanelHookOnRequest hook);

        public void OpenImportCharacterPanel();

        public void RequestSyncSceneAsync();
    }
}
