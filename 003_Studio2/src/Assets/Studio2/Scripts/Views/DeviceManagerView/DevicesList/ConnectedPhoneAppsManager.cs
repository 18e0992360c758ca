/*
 * Lists remote phone app devices through an owned EventList that serves as the entries' data
 * source. The list is filled from GetDevices on Start and kept current by connect and disconnect
 * events subscribed in Awake, and duplicates and unknown removals are ignored. Each created entry
 * is initialized with the manager's logger and services. Any entry creation or removal recomputes
 * HasPhones and raises onValueChanged. Signed-in users get a notification with a Connect action
 * for each newly added unpaired app. On destroy, each paired entry is asked to unpair and the
 * event handlers are removed.
 */
using System;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Remote;
using Entities.Persistence.Notifications;
using Serilog;
using ILogger = Serilog.ILogger;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes.Login;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI.MessageBox;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedPhoneAppsManager : SelectListEntryGenericInstancer<ConnectedPhoneAppsEntry>, ISerializedProperty
    {
        private DeviceManagerDevicesList _mDevicesList;
        
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [StudioInject(StudioInjectionKey.IRemoteApiDeviceManager)]
        private readonly IRemoteApiDeviceManager _remoteApiDeviceManager;

        private ILogger _logger;
        
        /// <summary>
        /// Passed to SetDataSource in Awake, and changed only through TryAddDeviceToList and
        /// TryRemoveDeviceFromList.
        /// </summary>
        private readonly EventList<IJalvorixGenericDevice> _devices = new EventList<IJalvorixGenericDevice>();

        private DeviceManagerDevicesList _devicesList =>
            _mDevicesList
                ? _mDevicesList
                : _mDevicesList = FloatingPanel.Get<DeviceManagerDevicesList>(FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);

        public bool HasPhones { get; private set; }

        public event EventHandler onValueChanged;
        
        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ConnectedPhoneAppsManager>().WithUnityContext(this);
            
            SetDataSource(_devices);
            // Events are subscribed in Awake, before Start loads the current devices. A device
            // reported both by GetDevices and by a connect event is added only once because of the
            // Contains check.
            _remoteApiDeviceManager.onDeviceConnected += RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected += RemoteApiDeviceManager_onDeviceDisconnected;
        }

        protected override void Start()
        {
            base.Start();

            foreach (var device in _remoteApiDeviceManager.GetDevices())
            {
                TryAddDeviceToList(device);
            }
        }
        
        protected override void OnDestroy()
        {
            // Unpair is async void, so these requests are started but not awaited before the
            // handlers below are removed.
            foreach (var entry in entries)
            {
                if (!entry.IsDevicePaired)
                {
                    continue;
                }

                entry.Unpair();
            }
            
            _remoteApiDeviceManager.onDeviceConnected -= RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected -= RemoteApiDeviceManager_onDeviceDisconnected;
        }

        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnEntryToBeCreated(ConnectedPhoneAppsEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            // Entries need these services in their pairing handlers, so they are handed over as
            // each entry is created.
            entry.Initialize(_logger, _remoteApiDeviceManager, _mixPanelTrackingManager, _devicesList);
            
            OnConnectedPhoneAppsChanged(entry, true);
        }

        protected override void OnEntryToBeDestroyed(ConnectedPhoneAppsEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            
            OnConnectedPhoneAppsChanged(entry, false);
        }

        #region Device list management

        private void RemoteApiDeviceManager_onDeviceConnected(object sender, DeviceConnectionUpdateArgs e)
        {
            TryAddDeviceToList(e.Device);
        }

        private void RemoteApiDeviceManager_onDeviceDisconnected(object sender, DeviceConnectionUpdateArgs e)
        {
            // A notification is posted only for a device the list actually held, and only when the
            // disconnect reports that it was paired.
            if (!TryRemoveDeviceFromList(e.Device))
            {
                return;
            }

            if (e.WasPaired)
            {
                NotificationSystem.Log($"Face Capture app disconnected - {e.DeviceName}", NotificationType.Warning);
            }
        }

        private bool TryAddDeviceToList(IJalvorixGenericDevice device)
        {
            // The Contains check keeps each device in the list at most once, and the return value
            // tells the caller whether anything changed.
            if (_devices.Contains(device))
            {
                return false;
            }

            _devices.Add(device);
            return true;
        }

        private bool TryRemoveDeviceFromList(IJalvorixGenericDevice device)
        {
            if (!_devices.Contains(device))
            {
                return false;
            }

            _devices.Remove(device);
            return true;
        }
        
        private void OnConnectedPhoneAppsChanged(ConnectedPhoneAppsEntry entry, bool deviceAdded)
        {
            // HasPhones is computed from the base class's visible entries, not from the count of
            // _devices.
            HasPhones = HasVisibleEntries();

            // The prompt appears only for an addition, only when a user is signed in, and only if
            // the device is not already paired.
            if (_loginAPI.isSignedIn & deviceAdded && !entry.value.isPaired)
            {
                // The Connect action makes the same pairing call as the entry's RequestPairing,
                // but anchors the error popup to the manager's transform.
                NotificationSystem.Log($"Face Capture app detected - {entry.value.deviceName}", NotificationType.Warning, "Connect", async () =>
                {
                    try
                    {
                        await StudioRuntimeUnity.PairToRemoteDevice(entry.value);
                    }
                    catch (System.Exception ex)
                    {
                        ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_PAIR_FAILED, ex, transform);
                    }
                });
            }

            RaiseOnValueChanged();
        }

        #endregion
    }
}
