/*
 * Declares the shared studio services as public fields, each tagged with the StudioInjectionKey
 * under which DependencyInjectionManager registers its value. Because they are public, the
 * manager's field scan finds them on derived environments. Each key may appear only once across
 * them.
 */
using Entities.Animator;
using Entities.Persistence;
using JalvorixSession.Interfaces;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;

using Entities.Abstractions.Remote;

using Studio2.Scripts.Managers;

using UnityEngine;

namespace Studio2.Scripts.DependencyInjection.Shared
{
    public class StudioEnvironmentBase : DependencyEnvironment
    {
        /// <summary>
        /// Every field is null until a subclass assigns it, as StudioEnvironment does in Awake; a
        /// null is still registered and logged as a warning.
        /// </summary>
        [StudioDependencyTarget(Key = StudioInjectionKey.ILoginAPI)]
        public ILoginAPI studioLoginManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IStudioSceneManager)]
        public ISceneManager sceneManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.TeamAPI)]
        public ITeamAPI teamAPI;

        [StudioDependencyTarget(Key = StudioInjectionKey.DashboardAPI)]
        public IDashboardAPI dashboardAPI;

        [StudioDependencyTarget(Key = StudioInjectionKey.IInternetConnectivityManager)]
        public IInternetConnectivityManager internetConnectivityManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IMotionLibraryManager)]
        public IMotionLibraryManager motionLibraryManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.ILibraryAssetDownloader)]
        public ILibraryAssetDownloader libraryAssetDownloader;

        [StudioDependencyTarget(Key = StudioInjectionKey.ICommercialManager)]
        public ICommercialManager commercialManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IInfoManager)]
        public IInfoManager infoManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IPresetsManager)]
        public IPresetsManager PresetsManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IRemoteApiDeviceManager)]
        public IRemoteApiDeviceManager remoteApiDeviceManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IIncidentManager)]
        public IIncidentManager incidentManager;
        
        [StudioDependencyTarget(Key = StudioInjectionKey.IMixPanelTrackingManager)]
        public IStudioMixPanelTrackingManager mixPanelTrackingManager;
        
        [StudioDependencyTarget(Key = StudioInjectionKey.IInputPairingManager)]
        public IInputPairingManager inputPairingManager;
        
        /// <summary>
        /// Registers the EventVariable wrapper itself, not the controller it holds. A member
        /// injected with this key must be typed as the EventVariable, or SetField logs a type
        /// mismatch.
        /// </summary>
        [StudioDependencyTarget(Key = StudioInjectionKey.WorldAnimatorController)]
        public EventVariable<WorldAnimatorController> worldAnimatorControllerEventVariable;
        
        [StudioDependencyTarget(Key=StudioInjectionKey.ISyncFrameworkManager)]
        public ISyncFrameworkManager syncFrameworkManager;

        [StudioDependencyTarget(Key = StudioInjectionKey.IJalvorixDeviceManager)]
        public IJalvorixDeviceManager jalvorixDeviceManager;
    }
}
