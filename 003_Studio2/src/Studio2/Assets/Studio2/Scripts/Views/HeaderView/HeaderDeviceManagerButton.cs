/*
 * Backs the header button for input devices: it follows local devices from the device manager and
 * phone devices from the remote API, and reduces their state to one status-dot colour plus
 * connection notifications. Awake subscribes to those sources and replays devices already
 * connected through the same added handler, so existing devices get the same setup as new
 * arrivals. Most device events are moved to the main thread before touching UI. Each added device
 * gets per-device handlers, and these are removed when the device is removed. Every change ends by
 * recomputing the cached error, firmware and loading flags and raising a value change.
 */
using Entities.Abstractions;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.Popups;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Views.Notifications;
using static StudioRuntimeUnity;
using DeviceLibrary.Helpers;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using System;
using System.Linq;
using UnityEngine;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.HeaderView
{
    public class HeaderDeviceManagerButton : SerializedPropertyBase
    {
        [SerializeField] private FloatingPanelHookOnRequest _devicesListHook;

        /// <summary>
        /// Backing fields for the lazily fetched panels below; they are looked up on first use, not
        /// in Awake.
        /// </summary>
        private DeviceManagerFloatingPanel _mDeviceManager;
        private FirmwareUpdateNotificationPanel _mFirmwareUpdatePopup;

        [StudioInject(StudioInjectionKey.IRemoteApiDeviceManager)] private readonly Entities.Abstractions.Remote.IRemoteApiDeviceManager _remoteApiDeviceManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)] private readonly IDashboardAPI _dashboardAPI;
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)] private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Fetched from FloatingPanel on first access and cached; the lookup repeats while the
        /// result is still null.
        /// </summary>
        private DeviceManagerFloatingPanel _deviceManager
        {
            get
            {
                if (_mDeviceManager == null) _mDeviceManager = FloatingPanel.Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                return _mDeviceManager;
            }
        }

        private FirmwareUpdateNotificationPanel _firmwareUpdatePopup
        {
            get
            {
                if (_mFirmwareUpdatePopup == null) _mFirmwareUpdatePopup = FloatingPanel.Get<FirmwareUpdateNotificationPanel>(FloatingPanelIdentity.FIRMWARE_UPDATE_NOTIFICATION_PANEL);
                return _mFirmwareUpdatePopup;
            }
        }

        /// <summary>
        /// Starts false and is set only when dashboard data loads; until then connection toasts are
        /// suppressed.
        /// </summary>
        private bool _showNotifications;
        private Serilog.ILogger _logger;

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<HeaderDeviceManagerButton>().WithUnityContext(this);

            // Snapshot of devices already known, replayed below so devices present at startup go
            // through the same setup as ones added later.
            var jalvorixDevices = _jalvorixDeviceManager.Devices.ToList();

            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;

            // A device on both USB and WiFi is replayed twice; the unsubscribe-then-subscribe in
            // OnConnectedDevicesChanged keeps it to one set of handlers.
            foreach (var x in jalvorixDevices)
            {
                if (x.IsUSBConnected) JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(this, new DeviceAddedRemovedArgs(x, true, ConnectionType.USB));
                if (x.IsWiFiConnected) JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(this, new DeviceAddedRemovedArgs(x, true, ConnectionType.WiFi));
            }

            _remoteApiDeviceManager.onDeviceConnected += RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected += RemoteApiDeviceManager_onDeviceDisconnected;
            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
        }

        private void OnDestroy()
        {
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
            _remoteApiDeviceManager.onDeviceConnected -= RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected -= RemoteApiDeviceManager_onDeviceDisconnected;
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
        }

        #endregion

        #region Listeners

        /// <summary>
        /// Connection and initialisation handlers queue their work on the main thread;
        /// Device_onDevicePaired and Device_onDeviceUpdated call straight through.
        /// </summary>
        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs args) => AsyncThread.RunOnMainThread(() => OnConnectedDevicesChanged(args.Device, args.Added, args.ConnectionType));
        private void RemoteApiDeviceManager_onDeviceConnected(object sender, Entities.Abstractions.Remote.DeviceConnectionUpdateArgs e) => AsyncThread.RunOnMainThread(() => OnConnectedPhoneDevicesChanged(e, true));
        private void RemoteApiDeviceManager_onDeviceDisconnected(object sender, Entities.Abstractions.Remote.DeviceConnectionUpdateArgs e) => AsyncThread.RunOnMainThread(() => OnConnectedPhoneDevicesChanged(e, false));
        private void Device_onDevicePaired(object sender, Entities.Abstractions.Remote.PairEventArgs e) => RaiseOnValueChanged();
        private void Device_onDeviceUpdated(object sender, System.EventArgs e) => CheckForDevicesStatus();
        /// <summary>
        /// Serves both onDeviceTypeAdded and onDeviceInitialized with deviceTypeAdded true, so
        /// either event can clear the WiFi setup notice and log a connection message.
        /// </summary>
        private void Device_onDeviceTypeAdded(object sender, ConnectionType e) => AsyncThread.RunOnMainThread(() => OnAddedDeviceInitialized(sender as IJalvorixDevice, e, true));

        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            // A one-way switch: nothing here sets it back to false.
            _showNotifications = true;
        }

        #endregion

        private void OnConnectedDevicesChanged(IJalvorixDevice device, bool deviceAdded, ConnectionType connectionType)
        {
            if (deviceAdded)
            {
                // Removing before adding keeps exactly one subscription per handler even when the
                // same device is reported added more than once, for example once for USB and once
                // for WiFi.
                device.onDeviceUpdated -= Device_onDeviceUpdated;
                device.onDeviceTypeAdded -= Device_onDeviceTypeAdded;
                device.onDeviceInitialized -= Device_onDeviceTypeAdded;

                device.onDeviceUpdated += Device_onDeviceUpdated;
                device.onDeviceTypeAdded += Device_onDeviceTypeAdded;
                device.onDeviceInitialized += Device_onDeviceTypeAdded;

                // An already-initialised device is set up at once, with deviceTypeAdded false, so
                // the connection-message branch in OnAddedDeviceInitialized is skipped.
                if (device.HasInitialized) OnAddedDeviceInitialized(device, connectionType, false);
            }
            else
            {
                device.onDeviceUpdated -= Device_onDeviceUpdated;
                device.onDeviceTypeAdded -= Device_onDeviceTypeAdded;
                device.onDeviceInitialized -= Device_onDeviceTypeAdded;
            }

            // The toast and status refresh run for both additions and removals.
            ShowDeviceConnectionChangedToaster(device, deviceAdded, connectionType);
            CheckForDevicesStatus();
        }

        private void OnConnectedPhoneDevicesChanged(Entities.Abstractions.Remote.DeviceConnectionUpdateArgs e, bool deviceAdded)
        {
            if (deviceAdded)
            {
                e.Device.onDevicePaired += Device_onDevicePaired;
                // An unpaired phone opens the devices list so it can be paired, unless the device
                // manager or the firmware panel is already visible.
                if (!e.Device.isPaired) ShowDevicesList();
            }
            else
                e.Device.onDevicePaired -= Device_onDevicePaired;

            RaiseOnValueChanged();
        }

        private void OnAddedDeviceInitialized(IJalvorixDevice device, ConnectionType connectionType, bool deviceTypeAdded)
        {
            _mixPanelTrackingManager.TrackLiveInputDeviceConnected(device, connectionType);

            var inputDeviceType = device.GetInputDevice(true);
            // Records the latest firmware seen per device family in player prefs: the first four
            // types store the hub version keyed by display name, the glove type stores the sensor
            // version, and the camera and face peripherals store nothing.
            switch (inputDeviceType)
            {
                case DeviceLibrary.InputDevices.SmartsuitPro1:
                case DeviceLibrary.InputDevices.SmartSuit:
                case DeviceLibrary.InputDevices.SmartIM:
                case DeviceLibrary.InputDevices.Smartfin:
                    playerPrefs.RegisterLatestKnownSmartgloveFirmware(device.GetDeviceDisplayName(true), device.CurrentHubVersion); break;

                case DeviceLibrary.InputDevices.SmartGlove: playerPrefs.CoilFirmwareCheck.RegisterLatestKnownFirmware(device.CurrentSensorVersion); break;

                case DeviceLibrary.InputDevices.MetaPeripheral_Camera:
                case DeviceLibrary.InputDevices.MetaPeripheral_Face: break;
            }

            // Example: a device that can configure its network, is connected only over USB, and
            // whose page is not open in the device manager gets a persistent warning. Its Setup
            // action opens that page and removes the warning.
            if (device.CanConfigureNetwork && !device.IsWiFiConnected && !_deviceManager.IsShowingDevice(device))
            {
                // Built from the WiFi-setup prefix and the device's string form; the same key is
                // rebuilt below to drop this notice when WiFi connects or the device is removed.
                var key = $"{PersistentNotifications.DEVICE_WIFI_SETUP}:{device}";
                var notification = new BaseNotification($"Device is not yet connected to {ConnectionType.WiFi.GetDescription()}", NotificationType.Warning, "Setup", () =>
                {
                    _deviceManager.SetDeviceAndOpen(device);
                    NotificationPanelManager.TryRemovePersistentNotification(key);
                });

                NotificationPanelManager.TryShowPersistentNotification(key, notification);
            }
            else if (deviceTypeAdded)
            {
                // Reached when no setup warning is needed and this call came from a device event;
                // a WiFi connection clears any earlier setup notice before the connection message
                // is logged.
                if (device.IsWiFiConnected) NotificationPanelManager.TryRemovePersistentNotification($"{PersistentNotifications.DEVICE_WIFI_SETUP}:{device}");
                NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(true,  connectionType), NotificationType.Default);
            }

            CheckForDevicesStatus();
        }

        private void ShowDeviceConnectionChangedToaster(IJalvorixDevice device, bool deviceAdded, ConnectionType connectionType)
        {
            if (!_showNotifications)
                return;

            // A USB command outside initialisation counts as a query, not a connection change, so
            // no toast is shown.
            if (device.IsPerformingUSBCommand && !device.IsInitializing)
                return; // SKIP: If the device is just being asked for info, we don't show a notification, to avoid spamming.

            if (deviceAdded)
            {
                // When the device's page is already open, the toast has no Open action.
                if (_deviceManager.IsShowingDevice(device))
                    NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(deviceAdded, connectionType), NotificationType.Default);
                else
                    NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(deviceAdded, connectionType), NotificationType.Default, "Open", () => _deviceManager.SetDeviceAndOpen(device));
            }
            else
            {
                // On disconnect, the device's WiFi setup notice is removed along with the warning
                // toast.
                NotificationPanelManager.TryRemovePersistentNotification($"{PersistentNotifications.DEVICE_WIFI_SETUP}:{device}");
                NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(deviceAdded, connectionType), NotificationType.Warning);
            }
        }

        /// <summary>
        /// Scans every known local device; phone devices from the remote API do not affect these
        /// three flags.
        /// </summary>
        private void CheckForDevicesStatus()
        {
            HasAnyDeviceError = _jalvorixDeviceManager.Devices.Any(x => x.HasError);
            HasAnyDeviceNewFirmware = _jalvorixDeviceManager.Devices.Any(x => x.HasNewFirmware);
            IsAnyDeviceLoading = _jalvorixDeviceManager.Devices.Any(x => JalvorixDeviceHelper.IsDeviceLoading(x));

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Priority order is error, then update available, then loading, then connected, else
        /// disconnected. Example: one device in error and another with new firmware gives the error
        /// colour.
        /// </summary>
        private UIColorTags GetIconDotColorTag()
        {
            if (HasAnyDeviceError)
                return UIColorTags.InputDeviceStatusError;

            if (HasAnyDeviceNewFirmware)
                return UIColorTags.InputDeviceStatusUpdateAvailable;

            if (IsAnyDeviceLoading)
                return UIColorTags.InputDeviceStatusInitializing;

            if (HasConnectedDevices)
                return UIColorTags.InputDeviceStatusConnected;

            return UIColorTags.InputDeviceStatusDisconnected;
        }

        #region Public Properties

        /// <summary>
        /// Unlike the cached flags, computed on each read, and it also counts devices detected by
        /// the remote API.
        /// </summary>
        public bool HasConnectedDevices => _jalvorixDeviceManager.HasAnyDevices || _remoteApiDeviceManager.HasDetectedDevices();
        public bool HasAnyDeviceError { get; private set; }
        public bool HasAnyDeviceNewFirmware { get; private set; }
        public bool IsAnyDeviceLoading { get; private set; }

        #endregion

        public Color IconDotColor => StudioColorManager.GetColor(GetIconDotColorTag());

        public void ShowDevicesList()
        {
            // Opening is skipped while the device manager or the firmware update panel is visible,
            // so the list does not open over either of them.
            if (_deviceManager.IsVisible || _firmwareUpdatePopup.IsVisible)
                return;

            _devicesListHook.GrabControl();
        }
    }
}
