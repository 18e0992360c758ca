/*
 * Shows the property window for one selected device and decides which tab is visible: info, Wi-Fi,
 * firmware, diagnostics or reboot-required. SetDeviceAndOpen is the entry point. It replaces a
 * child device with its parent, resets every tab panel when the device changes, gives the device
 * to all panels, picks a starting tab and then opens the window. Device events are posted to the
 * main thread through AsyncThread.RunOnMainThread before any panel refreshes. The read-only
 * properties at the bottom feed data binding and are read again after each RaiseOnValueChanged.
 * The current tab lives in one enum field and is restored when the same device is reopened.
 */
using DeviceLibrary.Helpers;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using EntityTypes;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Notifications;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using System;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView
{
    public class DeviceManagerFloatingPanel : FloatingPanelSerializedProperty
    {
        #region Inspector fields

        /// <summary>
        /// Maps each tab value to the panel that draws it. Every loop below visits all of these
        /// panels, and IsWifiPanelSelectable indexes the Wi-Fi entry directly.
        /// </summary>
        [SerializeField]
        private SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel> _panels;

        #endregion

        #region Private fields

        /// <summary>
        /// The tab shown now. It starts on Info and is rewritten by InitializeDeviceView,
        /// OnDeviceUpdated and SetDevicePanel.
        /// </summary>
        private DevicePropertiesPanelView _deviceManagerPropertiesPanelView = DevicePropertiesPanelView.Info;
        /// <summary>
        /// The tab that was visible when the window last closed. InitializeDeviceView uses it once,
        /// when the same device is reopened, and then sets it back to null.
        /// </summary>
        private DevicePropertiesPanelView? _deviceManagerPropertiesPanelOnClosed;
        private DeviceManagerDevicesList _mDevicesList;
        /// <summary>
        /// Assigned through the injection attribute, not in this class. Awake and OnDestroy
        /// subscribe and unsubscribe the same handler on it.
        /// </summary>
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        private Serilog.ILogger _logger;

        #endregion

        #region Private properties

        public IJalvorixDevice SelectedDevice { get; private set; }

        /// <summary>
        /// False when no device is selected, because the null-conditional yields null and null ==
        /// true is false.
        /// </summary>
        private bool _deviceRequiresReboot => SelectedDevice?.RequiresReboot == true;

        private DeviceManagerDevicesList _devicesList
        {
            get
            {
                // Looks up the devices list panel on first use and caches it. Unity's bool
                // conversion of an object also triggers a fresh lookup if the cached object was
                // destroyed.
                if (!_mDevicesList)
                {
                    _mDevicesList = FloatingPanel.Get<DeviceManagerDevicesList>(FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);
                }

                return _mDevicesList;
            }
        }

        #endregion

        #region Unity methods

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DeviceManagerFloatingPanel>().WithUnityContext(this);
            // Listens for devices being added or removed, so an open window can close itself when
            // its device goes away.
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        protected override void OnPanelOpen()
        {
            // SetDeviceAndOpen must run before the window opens. Several binding properties
            // dereference SelectedDevice without a null check.
            if (SelectedDevice == null)
            {
                throw new InvalidOperationException($"{nameof(SelectedDevice)} has not been set");
            }

            base.OnPanelOpen();
            // Opening this window closes the devices list, so the two are never open together.
            _devicesList.CloseFloatingPanel();
            NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.DEVICE_WIFI_SETUP);
            // The close-popup shortcut is registered only while the window is open. OnPanelClose
            // removes the same delegate.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("close-popup", CloseFloatingPanel);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            // Remembers the active tab so that reopening the same device returns to it.
            _deviceManagerPropertiesPanelOnClosed = _deviceManagerPropertiesPanelView;
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("close-popup", CloseFloatingPanel);
        }

        #endregion

        #region Private methods

        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs e)
        {
            // Acts only on removals, and only when this window is visible and showing that device.
            // The close is posted to the main thread.
            if (!e.Added && IsShowingDevice(e.Device))
            {
                AsyncThread.RunOnMainThread(CloseFloatingPanel);
            }
        }

        /// <summary>
        /// Each device event handler forwards its work to the main thread before touching panels.
        /// The type-added and type-removed events share one handler, which sends the device to
        /// every panel again.
        /// </summary>
        private void SelectedDevice_onDeviceUpdated(object sender, EventArgs e)
            => AsyncThread.RunOnMainThread(OnDeviceUpdated);

        private void SelectedDevice_onDeviceInitialized(object sender, ConnectionType e)
            => AsyncThread.RunOnMainThread(OnDeviceInitialized);

        private void SelectedDevice_onDeviceTypeRemoved(object sender, ConnectionType e)
            => AsyncThread.RunOnMainThread(OnDeviceTypeAddedRemoved);

        private void SelectedDevice_onDeviceTypeAdded(object sender, ConnectionType e)
            => AsyncThread.RunOnMainThread(OnDeviceTypeAddedRemoved);
        
        /// <summary>
        /// A null argument throws. A child device is swapped for its parent, so the window always
        /// shows the top-level device.
        /// </summary>
        public void SetDeviceAndOpen(IJalvorixDevice deviceToOpen)
        {
            if (deviceToOpen == null)
            {
                throw new ArgumentNullException(nameof(deviceToOpen));
            }
            
            //If we ever get a child device, always select the parent instead
            if (deviceToOpen.ParentDevice != null)
            {
                deviceToOpen = deviceToOpen.ParentDevice;
            }

            // Equality is tested after the parent swap. Opening a child of the device already
            // shown therefore counts as the same device and keeps the remembered tab.
            var isSameDevice = deviceToOpen.Equals(SelectedDevice);

            //If we are about to switch devices, reset some things
            if (!isSameDevice)
            {
                // Panels are cleared before the new device is set, so no tab shows values from the
                // previous device.
                foreach (var panel in _panels.Values)
                {
                    panel.ResetPanel();
                }
            }

            SetSelectedDevice(deviceToOpen);
            // The tab is chosen only after SetSelectedDevice, because InitializeDeviceView reads
            // the new device's state.
            InitializeDeviceView(isSameDevice);
            OpenFloatingPanel();
        }

        public bool IsShowingDevice(IJalvorixDevice device)
            => IsVisible && device.Equals(SelectedDevice);

        private void SetSelectedDevice(IJalvorixDevice device)
        {
            //If we are already showing the device all good, skip it
            if (SelectedDevice == device)
            {
                return;
            }

            //Remove event listeners from the old device
            if (SelectedDevice != null)
            {
                // Detaching from the old device stops its events from refreshing panels for a
                // device that is no longer shown.
                SelectedDevice.onDeviceUpdated -= SelectedDevice_onDeviceUpdated;
                SelectedDevice.onDeviceInitialized -= SelectedDevice_onDeviceInitialized;
                SelectedDevice.onDeviceTypeAdded -= SelectedDevice_onDeviceTypeAdded;
                SelectedDevice.onDeviceTypeRemoved -= SelectedDevice_onDeviceTypeRemoved;
            }
            //Setup the selected device and add event listeners
            SelectedDevice = device;
            if (SelectedDevice != null)
            {
                SelectedDevice.onDeviceUpdated += SelectedDevice_onDeviceUpdated;
                SelectedDevice.onDeviceInitialized += SelectedDevice_onDeviceInitialized;
                SelectedDevice.onDeviceTypeAdded += SelectedDevice_onDeviceTypeAdded;
                SelectedDevice.onDeviceTypeRemoved += SelectedDevice_onDeviceTypeRemoved;
            }

            //Set the device to all panels
            foreach (var panel in _panels.Values)
            {
                panel.SetSelectedDevice(SelectedDevice);
            }
        }

        /// <summary>
        /// Returns true only when a device is selected, no USB command is running, no reboot is
        /// pending (unless checkRebootRequired is false) and the device has initialized. Example:
        /// an initialized device that needs a reboot gives false for the tabs menu but true for the
        /// back button.
        /// </summary>
        private bool GetDeviceAvailability(bool checkRebootRequired = true)
        {
            if (SelectedDevice == null) //No device selected
            {
                return false;
            }
            if (IsUSBCommandOngoing) //We are still gathering diagnostics, the device state might change while doing a command.
            {
                return false;
            }
            if (checkRebootRequired && _deviceRequiresReboot)
            {
                return false;
            }
            
            return SelectedDevice.HasInitialized;
        }

        private void OnDeviceUpdated()
        {
            // A pending reboot forces the reboot-required tab on every update, whatever tab the
            // user had open.
            if (_deviceRequiresReboot)
            {
                _deviceManagerPropertiesPanelView = DevicePropertiesPanelView.RebootRequired;
            }
            foreach (var panel in _panels.Values)
            {
                panel.RefreshDeviceValues();
            }
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Called on the main thread once the device finishes initializing. Panels then load their
        /// firmware validity flags.
        /// </summary>
        private void OnDeviceInitialized()
        {
            foreach (var panel in _panels.Values)
            {
                panel.OnDeviceInitialized();
            }
            
            RaiseOnValueChanged();
        }

        private void OnDeviceTypeAddedRemoved()
        {
            foreach (var panel in _panels.Values)
            {
                panel.SetSelectedDevice(SelectedDevice);
            }
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Takes the first match in this order: reboot required; the remembered tab when the same
        /// device is reopened; Info while the device is initializing or running a USB command;
        /// Firmware or Diagnostics on error; Firmware when new firmware exists; Wi-Fi for a device
        /// not on Wi-Fi whose Wi-Fi panel holds a device; otherwise Info. Example: a reopened
        /// device that needs a reboot opens on reboot-required, and its remembered tab stays
        /// stored.
        /// </summary>
        public void InitializeDeviceView(bool reopenedDevice)
        {
            //If we are not on the same device we should try to open info tab else we open the tab we where on before
            var propertyPanelView = DevicePropertiesPanelView.Info;

            //Special check
            if (_deviceRequiresReboot)
            {
                propertyPanelView = DevicePropertiesPanelView.RebootRequired;
            }
            else if (reopenedDevice && _deviceManagerPropertiesPanelOnClosed != null)
            {
                propertyPanelView = _deviceManagerPropertiesPanelOnClosed.Value;
                // Cleared so the remembered tab is applied only once.
                _deviceManagerPropertiesPanelOnClosed = null;
            }
            else if (SelectedDevice.IsInitializing) //If we did not reopen the device and it's still initializing, always open info tab. It will autoopen correct tab after it's finished initializing.
            {
                propertyPanelView = DevicePropertiesPanelView.Info;
            }
            else if (SelectedDevice?.IsPerformingUSBCommand == true) //If device is performing USB action, open info tab
            {
                propertyPanelView = DevicePropertiesPanelView.Info;
            }
            else if (SelectedDevice.HasError) //The device needs attention
            {
                //Open firmware if a firmware update is allowed for this error
                propertyPanelView = DeviceLibraryHelper.IsFirmwareUpdateAllowed(SelectedDevice.ErrorType)
                    ? DevicePropertiesPanelView.Firmware
                    //Otherwise open troubleshoot panel
                    : DevicePropertiesPanelView.Diagnostics;
            }
            else if (SelectedDevice.HasNewFirmware) //No issues and a new firmware, open firmware tab
            {
                propertyPanelView = DevicePropertiesPanelView.Firmware;
            }
            else if (!SelectedDevice.IsWiFiConnected && IsWifiPanelSelectable) //Nothing concerning and we are connected via USB. Open wifi if it exist
            {
                propertyPanelView = DevicePropertiesPanelView.Wifi;
            }

            _deviceManagerPropertiesPanelView = propertyPanelView;
            RaiseOnValueChanged();
        }

        #endregion

        #region Properties for Data Binding

        public bool IsUSBDevice => SelectedDevice.IsUSBConnected;
        public bool IsWifiDevice => SelectedDevice.IsWiFiConnected;
        public bool IsUSBCommandOngoing => SelectedDevice?.IsPerformingUSBCommand == true;

        /// <summary>
        /// Panels become usable only after the device initializes. DeviceManagerPanelsAlpha turns
        /// this flag into an alpha value through the UI helper.
        /// </summary>
        public bool ArePanelsAvailable => SelectedDevice?.HasInitialized == true;

        /// <summary>
        /// The tabs menu respects a pending reboot. The back button ignores it.
        /// </summary>
        public bool IsTabsMenuAvailable => GetDeviceAvailability();
        public bool IsBackButtonAvailable => GetDeviceAvailability(false);

        public bool IsWifiPanelAvailable => SelectedDevice?.SupportsNetworkConfiguration == true;
        /// <summary>
        /// Asks the Wi-Fi tab's panel whether it holds a device. In the base panel this is a
        /// non-null check unless a subclass overrides it.
        /// </summary>
        public bool IsWifiPanelSelectable => _panels[DevicePropertiesPanelView.Wifi].HasValidDevice;

        public bool ShowStatusMessage => SelectedDevice != null && JalvorixDeviceHelper.GetShowStatusMessage(SelectedDevice);
        public bool ShowStatusErrorIcon => SelectedDevice?.Status == DeviceLibrary.DeviceStatus.ERROR;
        public bool ShowStatusWarningIcon { get; private set; }
        public bool ShowStatusSpinner => SelectedDevice != null && JalvorixDeviceHelper.IsDeviceLoading(SelectedDevice);
        /// <summary>
        /// The info icon is the fallback, shown only when no error icon, warning icon or spinner is
        /// shown.
        /// </summary>
        public bool ShowStatusInfoIcon => !ShowStatusErrorIcon && !ShowStatusWarningIcon && !ShowStatusSpinner;
        public bool IsInfoPanelActive => _deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Info;
        public bool IsWifiPanelActive => _deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Wifi;
        public bool IsFirmwarePanelActive => _deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Firmware;
        public bool IsDiagnosticsPanelActive => _deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Diagnostics;
        public bool ShowDeviceHubID => !string.IsNullOrWhiteSpace(SelectedDeviceHubID);
        /// <summary>
        /// The current tab as its integer value, for bindings that switch on a numeric index.
        /// </summary>
        public int DeviceManagerPropertiesPanelViewInt => (int)_deviceManagerPropertiesPanelView;
        public float DeviceManagerPanelsAlpha => UiUtilities.GetInteractableAlpha(ArePanelsAvailable);
        public string SelectedDeviceName => SelectedDevice?.DisplayName;
        /// <summary>
        /// Reads DeviceID through IInputDevice. ShowDeviceHubID hides the field when the result is
        /// null, empty or whitespace.
        /// </summary>
        public string SelectedDeviceHubID => ((IInputDevice)SelectedDevice)?.DeviceID;
        public string DeviceStatusMessage => SelectedDevice?.StatusMessage;
        public Color StatusMessageBackgroundColor => UnityHelper.GetColor(SelectedDevice.GetDeviceStatusBackgroundColorTag());
        public Color UsbConnectionIconColor => UnityHelper.GetColor(SelectedDevice.GetUSBDeviceConnectionColorTag());
        public Color WiFiConnectionIconColor => UnityHelper.GetColor(SelectedDevice.GetWifiDeviceConnectionColorTag());
        public Sprite SelectedDeviceSprite => SelectedDevice?.GetInputDeviceIcon(SpriteSizes.LARGE);

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_MANAGER;

        #endregion

        /// <summary>
        /// Switches tabs directly from the UI. No availability check is made here.
        /// </summary>
        public void SetDevicePanel(DevicePropertiesPanelView panelView)
        {
            _deviceManagerPropertiesPanelView = panelView;
            RaiseOnValueChanged();
        }
    }
}
