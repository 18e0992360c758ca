/*
 * Keeps a persistent warning about bad coil signal quality in step with device state. The
 * constructor subscribes to the device manager's add/remove event and Dispose unsubscribes. Each
 * added device gets a residual-state handler attached, and each removed device has it detached.
 * Every path ends in showing or removing the one notification keyed by BAD_EMF_RESIDUAL_STATE, and
 * it is shown only while a scene is active, live coil devices exist and a device reports a bad
 * state. Setting HasActiveScene re-runs the full check, so opening or closing a scene updates the
 * warning.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Persistence;
using Entities.Persistence.Notifications;
using Serilog;
using ILogger = Serilog.ILogger;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.Views.Notifications;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneStateChecker : IDisposable
    {
        private bool _hasActiveScene;
        private readonly CoilProHandler _coilProHandler;
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        /// <summary>
        /// A single instance is reused for every show, and its action opens the troubleshooting
        /// article.
        /// </summary>
        private readonly BaseNotification _badResidualNotification = new BaseNotification("Bad Coil Pro signal quality on one or more devices", 
            NotificationType.Warning, 
            "Learn more", 
            () => global::Studio2.Scripts.Utilities.UiUtilities.OpenArticle(Scripts.UI.HelpArticles.COIL_PRO_TROUBLESHOOTING));
        
        public bool HasActiveScene
        {
            get => _hasActiveScene;
            set
            {
                _hasActiveScene = value;
                // Rechecking on every set means that losing the active scene removes the warning
                // even if devices still report a bad state.
                CheckAnyDeviceEmfResidualState();
            }
        }
        
        /// <summary>
        /// Both conditions are read fresh on each call, because live coil devices can come and go
        /// between checks.
        /// </summary>
        private bool _shouldEmfResidualWarningBeShown => HasActiveScene && _coilProHandler.HasLiveCoilDevices();
    
        private readonly ILogger _logger;
        public SceneStateChecker(CoilProHandler coilProHandler, IJalvorixDeviceManager jalvorixDeviceManager)
        {
            _logger = Logger.GetLogger<SceneStateChecker>();
            _coilProHandler = coilProHandler;
            _jalvorixDeviceManager = jalvorixDeviceManager;
            // Only devices added after construction get the residual-state handler. Devices
            // already in the manager are still covered by the list query in
            // CheckAnyDeviceEmfResidualState.
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }
        public void Dispose()
        {
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs e)
        { 
            if (e.Added)
            { 
                // The device is checked before its handler is attached, so a device that arrives
                // already in a bad state is reported at once.
                CheckDeviceEmfResidualState(e.Device);
                e.Device.onEmfResidualStateChanged += Device_onEmfResidualStateChanged;
            }
            else
            {
                // On removal the full list is rechecked, because the departing device may have
                // been the only bad one.
                CheckAnyDeviceEmfResidualState();
                e.Device.onEmfResidualStateChanged -= Device_onEmfResidualStateChanged;
            }
        }

        private void Device_onEmfResidualStateChanged(object sender, EventArgs e)
        {
            // The sender must be the device itself. Any other sender becomes null and fails in the
            // check below.
            CheckDeviceEmfResidualState(sender as IJalvorixDevice);
        }

        /// <summary>
        /// A bad device shows the warning directly. A good device triggers the full-list check
        /// instead, since another device may still be bad.
        /// </summary>
        private void CheckDeviceEmfResidualState(IJalvorixDevice device)
        {
            if (device.HasBadEmfResidualState)
            {
                ShowBadEmfResidualState();
            }
            else
            {
                CheckAnyDeviceEmfResidualState();
            }
        }

        public void CheckAnyDeviceEmfResidualState()
        {
            if (_shouldEmfResidualWarningBeShown && _jalvorixDeviceManager.Devices.Any(x => x.HasBadEmfResidualState))
            {
                ShowBadEmfResidualState();
            }
            else
            {
                // Removal is attempted whenever the show conditions fail, so repeated good reports
                // call it again each time.
                NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.BAD_EMF_RESIDUAL_STATE);
            }
        }

        private void ShowBadEmfResidualState()
        {
            // This guard stops a single bad device from showing the warning outside a scene or
            // when no coil device is live.
            if (_shouldEmfResidualWarningBeShown)
            {
                NotificationPanelManager.TryShowPersistentNotification(PersistentNotifications.BAD_EMF_RESIDUAL_STATE, _badResidualNotification);
            }
        }
    }
}
