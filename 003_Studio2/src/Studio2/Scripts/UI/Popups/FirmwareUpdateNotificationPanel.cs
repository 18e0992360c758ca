/*
 * Watches devices as they are added and, for an initialized device that needs or offers new
 * firmware, opens a prompt that can hand the device to the device manager panel. Additions are
 * followed through an initialization callback when needed and then marshalled to the main thread.
 * The chosen device is held in _upgradeableDevice from SetDeviceAndOpen until OnPanelClose clears
 * it, and while it is set no other device is prompted. Each device ID is recorded when the panel
 * opens, so a device is prompted at most once per panel instance, and the public properties
 * describe the held device for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using EntityTypes;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using UnityEngine;
using Studio2.Scripts.DependencyInjection;
using DeviceLibrary.Helpers;
using Entities;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class FirmwareUpdateNotificationPanel : PopupFloatingPanelSerializedProperty
    {
        private const int MS_DELAY_TO_CHECK_FOR_MATCHING_USB = 20000;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.FIRMWARE_UPDATE_NOTIFICATION_PANEL;

        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;

        /// <summary>
        /// Filled in OnPanelOpen and never cleared here, so it lives as long as the panel.
        /// </summary>
        private readonly List<string> _devicesAlreadyPrompted = new List<string>();
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();
        private IJalvorixDevice _upgradeableDevice;

        private DeviceManagerFloatingPanel _mDeviceManager;
        /// <summary>
        /// Looks the device manager panel up on first use and caches it.
        /// </summary>
        private DeviceManagerFloatingPanel _deviceManager
        {
            get
            {
                if (_mDeviceManager == null)
                {
                    _mDeviceManager = Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                }
                return _mDeviceManager;
            }
        }

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            // Subscribed in Awake rather than on open, because the panel has to notice new devices
            // while it is closed.
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        #endregion

        #region Abstract implementation

        protected override void OnPanelOpen()
        {
            // SetDeviceAndOpen must assign the device before opening; any path that opens without
            // one throws here.
            if (_upgradeableDevice == null)
            {
                throw new InvalidOperationException("No device set for the firmware update panel");
            }

            base.OnPanelOpen();

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", OpenFirmwareUpdatePanel));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", OpenFirmwareUpdatePanel));

            // Recording the ID on open, not on detection, is what stops the same device from being
            // prompted again.
            _devicesAlreadyPrompted.Add(_upgradeableDevice.DeviceID);
            RaiseOnValueChanged();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            if (_upgradeableDevice != null)
            {
                _upgradeableDevice.onDeviceTypeAdded -= UpgradeableDevice_onDeviceTypeAdded;
                _upgradeableDevice = null;
            }

            // Drops both Enter shortcuts taken on open and empties the token list so the next open
            // starts fresh.
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
        }

        #endregion

        #region Callbacks

        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs e)
        {
            if (e.Added)
            {
                OnDeviceAdded(e.Device);
            }
            else if (e.Device == _upgradeableDevice)
            {
                // Only removal of the device being shown matters; it closes the prompt on the main
                // thread.
                AsyncThread.RunOnMainThread(CloseFloatingPanel);
            }
        }

        private void Device_onDeviceInitialized(object sender, ConnectionType connectionType)
        {
            if (!(sender is IJalvorixDevice device))
            {
                throw new InvalidCastException($"Event sender is not of type {typeof(IJalvorixDevice)}");
            }
            // One-shot: the handler removes itself so a device is forwarded only after its first
            // initialization.
            device.onDeviceInitialized -= Device_onDeviceInitialized;
            AsyncThread.RunOnMainThread(() => OnInitializedDeviceAdded(device));
        }

        private void UpgradeableDevice_onDeviceTypeAdded(object sender, ConnectionType e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        #region Utility

        private void OnDeviceAdded(IJalvorixDevice device)
        {
            if (!device.HasInitialized)
            {
                device.onDeviceInitialized += Device_onDeviceInitialized;
                return;
            }
            AsyncThread.RunOnMainThread(() => OnInitializedDeviceAdded(device));
        }

        private void OnInitializedDeviceAdded(IJalvorixDevice device)
        {
            // Example: while one device is shown, a second device needing firmware is dropped here
            // without being recorded, so it may still be prompted if its added event fires again;
            // the same holds while the device manager is visible.
            if (_upgradeableDevice != null || _deviceManager.IsVisible)
            {
                return;
            }

            if (_devicesAlreadyPrompted.Contains(device.DeviceID))
            {
                // Already prompted with this device
                return;
            }

            // Prompts if the device's error type suggests an update or the device reports newer
            // firmware itself.
            if (!device.ErrorType.IsFirmwareUpdateSuggested() && !device.HasNewFirmware)
            {
                return;
            }
            SetDeviceAndOpen(device);
        }

        #endregion

        public bool IsUSBConnected => _upgradeableDevice?.IsUSBConnected ?? false;

        public bool AnyUSBDeviceInitializing => _jalvorixDeviceManager.Devices.Any(x => x.IsUSBConnected && !x.HasInitialized);

        /// <summary>
        /// True only when the shown device is not on USB and no USB device is still initializing.
        /// </summary>
        public bool ShowWiFiConnectedOnlyInfo => !IsUSBConnected && !AnyUSBDeviceInitializing;

        public bool ShowNewHubVersionText => _upgradeableDevice?.HasNewHubFirmware ?? false;

        public bool ShowNewSensorVersionText => _upgradeableDevice?.HasNewSensorFirmware ?? false;

        public bool IsRequiredFirmwareUpdate => _upgradeableDevice?.ErrorType.IsFirmwareUpdateRequired() ?? false;

        public string TitleText => "New firmware available for your " + _upgradeableDevice?.DisplayName;

        /// <summary>
        /// Null unless the device reports newer hub firmware; the check also guards the dereference
        /// of _upgradeableDevice.
        /// </summary>
        public string NewHubVersionText => !(_upgradeableDevice?.HasNewHubFirmware ?? false) ? null : $"New hub firmware: v{_upgradeableDevice.LatestHubVersion}";

        public string NewSensorVersionText => !(_upgradeableDevice?.HasNewSensorFirmware ?? false) ? null : $"New sensor firmware: v{_upgradeableDevice.LatestSensorVersion}";

        public Sprite DeviceIcon => _upgradeableDevice?.GetInputDeviceIcon(SpriteSizes.LARGE);

        private void SetDeviceAndOpen(IJalvorixDevice device)
        {
            _upgradeableDevice = device ?? throw new ArgumentNullException(nameof(device));
            // Lets bound views recompute when the held device gains a connection type;
            // OnPanelClose removes this handler.
            _upgradeableDevice.onDeviceTypeAdded += UpgradeableDevice_onDeviceTypeAdded;

            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        public void OpenFirmwareUpdatePanel()
        {
            // The device is passed on before closing because OnPanelClose clears
            // _upgradeableDevice.
            _deviceManager.SetDeviceAndOpen(_upgradeableDevice);
            CloseFloatingPanel();
        }
    }

}
