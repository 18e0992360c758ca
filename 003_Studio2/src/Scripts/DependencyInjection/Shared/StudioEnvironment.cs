/*
 * Scene environment that, in Awake, copies the running studio services from StudioRuntimeUnity's
 * static members into the inherited keyed fields and marks the scene as not standalone.
 */
using Studio2.Scripts.Managers;

using UnityEngine;

namespace Studio2.Scripts.DependencyInjection.Shared
{
    public class StudioEnvironment : StudioEnvironmentBase
    {
        /// <summary>
        /// The manager reads these fields only when it first builds its library. This Awake must
        /// therefore run before any injectable component's Awake; otherwise, outside the editor,
        /// the library keeps nulls for these keys.
        /// </summary>
        private void Awake()
        {
            StudioRuntimeUnity.isStandaloneUnityScene = false;
            studioLoginManager = StudioRuntimeUnity.loginAPI;
            sceneManager = StudioRuntimeUnity.sceneManager;
            teamAPI = StudioRuntimeUnity.teamAPI;
            dashboardAPI = StudioRuntimeUnity.dashboardAPI;
            internetConnectivityManager = StudioRuntimeUnity.internetConnectivityManager;
            libraryAssetDownloader = StudioRuntimeUnity.libraryAssetDownloader;
            motionLibraryManager = StudioRuntimeUnity.motionLibraryManager;
            commercialManager = StudioRuntimeUnity.s_CommercialManager;
            infoManager = StudioRuntimeUnity.s_InfoManager;
            PresetsManager = StudioRuntimeUnity.s_PresetsManager;
            remoteApiDeviceManager = StudioRuntimeUnity.remoteApiDeviceManager;
            incidentManager = StudioRuntimeUnity.incidentManager;
            mixPanelTrackingManager = StudioRuntimeUnity.mixPanelTrackingManager;
            inputPairingManager = StudioRuntimeUnity.inputPairingManager;
            worldAnimatorControllerEventVariable = StudioRuntimeUnity.worldAnimator;
            syncFrameworkManager = StudioRuntimeUnity.syncFrameworkManager;
            jalvorixDeviceManager = StudioRuntimeUnity.JalvorixDeviceManager;
        }

        /// <summary>
        /// Editor context-menu action that saves the active scene's world through
        /// StudioRuntimeUnity, using the sceneManager filled in Awake.
        /// </summary>
        [ContextMenu("Save World to File")]
        public void SaveCurrentWorldToFile() => StudioRuntimeUnity.SaveSceneWorldToFile(sceneManager.GetActiveIStudioScene());
    }
}
