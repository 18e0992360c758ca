/*
 * Shared base for every tab panel in the device window. The window gives a panel its device
 * through SetSelectedDevice, clears it with ResetPanel, and forwards initialization and updates
 * through OnDeviceInitialized and RefreshDeviceValues. Each of these paths ends in
 * RaiseOnValueChanged, so bound UI reads the properties below again. Firmware validity flags are
 * captured only once the device has initialized, and the device-derived flags and fields read
 * false or null while no device is set. Panels also refresh whenever the USB-functions visibility
 * setting changes.
 */
using DeviceLibrary.Helpers;
using Assets.Studio2.Scripts.Managers;
using EntityTypes;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using System;
using UnityEngine;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public abstract class DeviceManagerBasePanel : SerializedPropertyBase
    {
        #region Protected fields

        /// <summary>
        /// Both services are assigned through the injection attributes, not in this class.
        /// </summary>
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        protected readonly IJalvorixDeviceManager JalvorixDeviceManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;
        protected Serilog.ILogger Logger;
        #endregion

        #region Protected properties
        protected IJalvorixDevice SelectedDevice { get; private set; }
        public virtual bool HasValidDevice => SelectedDevice != null;
        /// <summary>
        /// True only when the device has an error whose type the helper marks as
        /// firmware-suggested. False when no device is set.
        /// </summary>
        protected bool SuggestFirmwareOnError => SelectedDevice?.HasError == true
                                                 && DeviceLibraryHelper.IsFirmwareUpdateSuggested(SelectedDevice.ErrorType);
        #endregion

        #region Unity signals

        protected override void Awake()
        {
            base.Awake();
            Logger = Entities.Abstractions.Helper.Logger.GetLogger<DeviceManagerInfoPanel>().WithUnityContext(this);
            // Refreshes bindings when USB feature visibility toggles. OnDestroy removes the same
            // handler.
            HideFeaturesManager.usbDeviceFunctions.isVisible.onValueChanged += UsbFunctionsVisible_onValueChanged;
        }

        protected virtual void OnDestroy()
        {
            HideFeaturesManager.usbDeviceFunctions.isVisible.onValueChanged -= UsbFunctionsVisible_onValueChanged;
        }

        protected void UsbFunctionsVisible_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }
        
        #endregion

        #region Public methods

        /// <summary>
        /// If the device has already initialized, OnDeviceInitialized runs right away, so a device
        /// that finished before it was selected still gets its firmware flags. Change is then
        /// raised by that call and again by the final refresh.
        /// </summary>
        public virtual void SetSelectedDevice(IJalvorixDevice device)
        {
            SelectedDevice = device;

            if (SelectedDevice != null)
            {
                DeviceIcon = SelectedDevice.GetInputDeviceIcon(SpriteSizes.LARGE);
                if (SelectedDevice.HasInitialized)
                {
                    OnDeviceInitialized();
                }
            }
            RefreshDeviceValues();
        }

        /// <summary>
        /// Clears everything that SetSelectedDevice and OnDeviceInitialized set, so the panel shows
        /// nothing from a previous device.
        /// </summary>
        public virtual void ResetPanel()
        {
            SelectedDevice = null;
            DeviceIcon = null;
            HasValidHubFirmware = false;
            HasValidSensorFirmware = false;
            RefreshDeviceValues();
        }

        /// <summary>
        /// Throws without a device. Caches whether the hub and sensor versions are valid, which
        /// lets the installed-version texts fall back to N/A.
        /// </summary>
        public virtual void OnDeviceInitialized()
        {
            if (SelectedDevice == null)
            {
                throw new InvalidOperationException($"{nameof(SelectedDevice)} has not been set");
            }

            HasValidHubFirmware = SelectedDevice.CurrentHubVersion.IsValid();
            HasValidSensorFirmware = SelectedDevice.CurrentSensorVersion.IsValid();
            RefreshDeviceValues();
        }

        public virtual void RefreshDeviceValues()
        {
            RaiseOnValueChanged();
        }
        #endregion

        #region Properties for UI

        public bool IsUSBDevice => SelectedDevice?.IsUSBConnected == true;
        public bool IsWifiDevice => SelectedDevice?.IsWiFiConnected == true;
        public bool DeviceHasSensors => SelectedDevice?.HasSensors == true;
        public bool IsRenamable => SelectedDevice?.SupportsCustomName == true;
        /// <summary>
        /// True if either the hub or the sensor has newer firmware.
        /// </summary>
        public bool FirmwareUpdateAvailable => NewHubFirmwareAvailable || NewSensorFirmwareAvailable;
        public bool NewHubFirmwareAvailable => SelectedDevice?.HasNewHubFirmware == true;
        public bool NewSensorFirmwareAvailable => SelectedDevice?.HasNewSensorFirmware == true;
        public bool CanUpgradeFirmware => SelectedDevice?.CanUpgradeFirmware == true ;
        public bool HasValidHubFirmware { get; private set; }
        public bool HasValidSensorFirmware { get; private set; }
        public bool IsPerformingUSBCommand => SelectedDevice?.IsPerformingUSBCommand == true;
        public bool IsUSBDeviceInBootloaderMode => SelectedDevice?.IsInBootloaderMode == true;
        public string DeviceID => ((IInputDevice)SelectedDevice)?.DeviceID;
        public string DeviceSerialNumber => SelectedDevice?.HubSerialNumber;
        public string DeviceCPUID => SelectedDevice?.HubCpuID;
        public string DeviceProdAssy => SelectedDevice?.HubProductionAssemblyNumber;
        public string DeviceLongName => SelectedDevice?.DisplayName;
        public string DeviceTypeName => SelectedDevice?.DeviceName;
        /// <summary>
        /// With a valid hub version this shows "v" plus the version, otherwise "N/A". The
        /// available-version texts below add the "v" prefix without any validity check.
        /// </summary>
        public string InstalledHubFirmwareText => HasValidHubFirmware ? $"v{SelectedDevice?.CurrentHubVersion}" : "N/A";
        public string AvailableHubFirmwareText => $"v{SelectedDevice?.LatestHubVersion}";
        public string InstalledSensorFirmwareText => HasValidSensorFirmware ? $"v{SelectedDevice?.CurrentSensorVersion}" : "N/A";
        public string AvailableSensorFirmwareText => $"v{SelectedDevice?.LatestSensorVersion}";
        public Sprite DeviceIcon { get; private set; }

        #endregion
    }
}
