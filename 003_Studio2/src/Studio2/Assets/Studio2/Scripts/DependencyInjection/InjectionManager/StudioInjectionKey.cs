/*
 * An enum of keys, named after variables or service types, that identify injectable values. Only
 * VAR_MAIN_WORLD and VAR_FIRMWARE_FOLDER_PATH have explicit numbers.
 */
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.SceneView.UI;

namespace Studio2.Scripts.DependencyInjection
{
    public enum StudioInjectionKey
    {
        VAR_MAIN_WORLD = 10,
        
        /// <summary>
        /// Every later member counts up from here, so ILoginAPI is 5201 and TeamAPI is 5219.
        /// Inserting a member mid-list shifts the number of every member after it.
        /// </summary>
        VAR_FIRMWARE_FOLDER_PATH = 5200,
        ILoginAPI,
        IStudioSceneManager,
        ILibraryAssetDownloader,
        ISceneAssetDownloader,
        IMotionLibraryManager,
        ICommercialManager,
        IInfoManager,
        IPresetsManager,
        IInternetConnectivityManager,
        IRemoteApiDeviceManager,
        IIncidentManager,
        IMixPanelTrackingManager,
        WorldAnimatorController,
        DragAndDropManager,
        IInputPairingManager,
        ISyncFrameworkManager,
        IJalvorixDeviceManager,
        DashboardAPI,
        TeamAPI,
    }
}
