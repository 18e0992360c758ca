/*
 * Receives whether the export panel is open and whether any clips or folders exist.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISceneOutlinerClipsInstancer
    {
        void SetIsExportPanelOpen(bool isExportPanelOpen);
        void SetHasClipsOrFolders(bool hasClipsOrFolders);
    }
}
