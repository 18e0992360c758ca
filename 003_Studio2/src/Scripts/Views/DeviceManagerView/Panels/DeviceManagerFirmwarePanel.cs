/*
 * Drives the firmware part of the device manager: it decides which status, instructions and button
 * text to show for the selected device, and it runs firmware install, reinstall and sensor-boot
 * requests. Two pieces of state, the firmware status and the panel view, change only through
 * ResetPanel, SetDeviceFirmwareStatus and SetIsUpdating. Each of these ends with
 * RaiseOnValueChanged so the bound UI reads the new values. An install goes from a UI action
 * through UpgradeFirmware or ReinstallFirmware into InstallLatestFirmware. That method switches
 * the view to updating, awaits the device, reports analytics and a production metric, and always
 * switches the view back. Errors from install and boot requests surface as popups rather than
 * reaching the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Models;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes.JalvorixDevices;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerFirmwarePanel : DeviceManagerBasePanel
    {
        /// <summary>
        /// Once this is UpdateFailed or UpdateCompleted it stays that way across refreshes until
        /// ResetPanel returns it to None, so the result of the last install remains visible.
        /// </summary>
        private DeviceFirmwareStatus _deviceFirmwareStatus = DeviceFirmwareStatus.None;
        private FirmwareUpdatePanelView _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;

        #region panel overrides

        /// <summary>
        /// Returns both pieces of state to their starting values, which also clears a finished
        /// install's result.
        /// </summary>
        public override void ResetPanel()
        {
            base.ResetPanel();
            _deviceFirmwareStatus = DeviceFirmwareStatus.None;
            _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;
            RaiseOnValueChanged();
        }

        public override void RefreshDeviceValues()
        {
            base.RefreshDeviceValues();
            SetDeviceFirmwareStatus();
        }

        #endregion

        private void SetDeviceFirmwareStatus()
        {
            // With no device, or with a finished install result already recorded, the status is
            // not recalculated, but the change event still fires.
            if (SelectedDevice != null && _deviceFirmwareStatus != DeviceFirmwareStatus.UpdateFailed &&
                _deviceFirmwareStatus != DeviceFirmwareStatus.UpdateCompleted)
            {
                // When neither an update nor a reinstall suggestion applies, the status is left as
                // it was rather than reset. A USB device gets the install-modal status, and any
                // other connection gets the status saying firmware can't be installed.
                if (FirmwareUpdateAvailable || SuggestFirmwareOnError)
                {
                    _deviceFirmwareStatus = IsUSBDevice
                        ? DeviceFirmwareStatus.ModalOpenedToInstallFirmware
                        : DeviceFirmwareStatus.WirelessDeviceCantInstallFirmware;
                }
            }
            RaiseOnValueChanged();
        }

        private void SetIsUpdating(bool isUpdating, bool updateFailed = false)
        {
            // Starting an update only switches the view; the status keeps its prior value until
            // the update ends.
            if (isUpdating)
            {
                _firmwareUpdatePanelView = FirmwareUpdatePanelView.UpdatingFirmware;
            }
            else
            {
                // Ending an update records its outcome, which SetDeviceFirmwareStatus will then
                // not overwrite.
                _deviceFirmwareStatus = updateFailed
                    ? DeviceFirmwareStatus.UpdateFailed
                    : DeviceFirmwareStatus.UpdateCompleted;
                _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;
            }

            RaiseOnValueChanged();
        }

        private async Task InstallLatestFirmware(bool forceReinstall = false)
        {
            // This check throws before the try, so a refused install never touches panel state or
            // the metric. A forced reinstall skips the check.
            if (!CanUpgradeFirmware && !forceReinstall)
            {
                throw new ErrorCodeException(ErrorCode.DEVICE_FIRMWARE_UPDATE_NOT_ALLOWED,
                    new InvalidOperationException(SelectedDevice.CannotUpgradeFirmwareReason));
            }

            // The metric is created before the try so that both the success path and the failure
            // path can report to it.
            UpgradeFirmwareMetric upgradeFirmwareMetric = LiveProductionMetricFactory.InitiateNewUpgradeFirmwareMetric();
            bool updateFailed = false;
            
            try
            {
                using (var cancellationTokenSrc = new CancellationTokenSource())
                {
                    SetIsUpdating(true);
                    
                    // Versions are captured before the update so the analytics call afterwards can
                    // compare what was installed against the latest versions.
                    FirmwareVersion installedHubFw = SelectedDevice.CurrentHubVersion;
                    FirmwareVersion installedSensorFw = SelectedDevice.CurrentSensorVersion;

                    // Two tracking callbacks are handed to the device's update call, one for hub
                    // update requests and one for sensor update requests.
                    UpdateFirmwareResult result = await SelectedDevice.UpdateFirmware(forceReinstall,
                        () => MixPanelTrackingManager.TrackHubFirmwareUpdateRequested(SelectedDevice,
                            NewHubFirmwareAvailable),
                        () => MixPanelTrackingManager.TrackSensorFirmwareUpdateRequested(SelectedDevice,
                            NewSensorFirmwareAvailable),
                        cancellationTokenSrc.Token);

                    MixPanelTrackingManager.TrackFirmwareUpdated(SelectedDevice,
                        result.HubFirmwareUpdated,
                        installedHubFw,
                        SelectedDevice.LatestHubVersion,
                        result.SensorFirmwareUpdated,
                        installedSensorFw,
                        SelectedDevice.LatestSensorVersion);
                    
                    upgradeFirmwareMetric.Succeeded();
                }
            }
            catch (FileNotFoundException e)
            {
                // A missing firmware file becomes an ErrorCodeException with its own code. An
                // exception thrown from one catch clause is not caught by a sibling clause, so
                // this path does not reach the metric-failure branch below.
                updateFailed = true;
                throw new ErrorCodeException(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
            }
            catch (Exception e)
            {
                updateFailed = true;
                // Any other failure is recorded on the metric and rethrown unchanged, keeping its
                // stack trace, so the caller chooses the error code.
                upgradeFirmwareMetric.Failed(e);
                throw;
            }
            finally
            {
                // Runs on success and on every failure, before the exception reaches the caller.
                // By the time an error popup appears, the view is back to InfoView and the outcome
                // has been recorded.
                SetIsUpdating(false, updateFailed);
            }
        }
        
        // UI Fields/Actions/Methods
        public int FirmwareInfoStatusInt => (int)_deviceFirmwareStatus;
        /// <summary>
        /// The enum values are exposed as ints for the UI bindings.
        /// </summary>
        public int FirmwareUpdatePanelViewInt => (int)_firmwareUpdatePanelView;

        /// <summary>
        /// Checks run in priority order. A device that cannot upgrade shows its own reason first. A
        /// USB device that can upgrade and has an update available gets the don't-disconnect
        /// warning. The same device with no update and no error suggestion falls through to the
        /// keep-plugged-in text.
        /// </summary>
        public string GetFirmwareUpdateInstructionsText()
        {
            if(SelectedDevice == null)
                return null;
            
            if(!CanUpgradeFirmware)
                return SelectedDevice.CannotUpgradeFirmwareReason;

            if (FirmwareUpdateAvailable)
            {
                return IsUSBDevice
                    ? "<b>Don't disconnect</b> your device while updating the firmware or it may stop working."
                    : "Connect your device via USB to update firmware.";
            }
            else if (SuggestFirmwareOnError)
            {
                return IsUSBDevice ? 
                    "Re-install the firmware to try to fix the error. If this doesn't work, please contact support." 
                    : "Connect your device via USB to re-install the firmware to try to fix the error";
            }

            return "Please keep the device plugged in via USB until the entire firmware update process is complete.";
        }

        /// <summary>
        /// Installed version details show only when nothing newer is pending and the installed
        /// firmware is valid.
        /// </summary>
        public bool ShowInstalledHubVersionInfo => !NewHubFirmwareAvailable && HasValidHubFirmware;
        public bool ShowInstalledSensorVersionInfo => !NewSensorFirmwareAvailable && HasValidSensorFirmware;
        /// <summary>
        /// The button is disabled while another USB command runs or while the device cannot
        /// upgrade.
        /// </summary>
        public bool IsUpdateFirmwareButtonSelectable => !IsPerformingUSBCommand && CanUpgradeFirmware;

        /// <summary>
        /// An available update takes priority over the validity check. With no update pending,
        /// invalid firmware reads as missing data.
        /// </summary>
        private string GetHubFirmwareStatusText()
        {
            if (NewHubFirmwareAvailable)
            {
                return "Hub update available";
            }
            
            return HasValidHubFirmware ? "Hub up-to-date" : "Missing data";
        }

        /// <summary>
        /// Applies the same rules as the hub text, but to the sensors.
        /// </summary>
        private string GetSensorFirmwareStatusText()
        {
            if (NewSensorFirmwareAvailable)
            {
                return "Sensor update available";
            }
            
            return HasValidSensorFirmware ? "Sensors up-to-date" : "Missing data";
        }

        public string HubFirmwareStatusText => GetHubFirmwareStatusText();
        public string SensorFirmwareStatusText => GetSensorFirmwareStatusText();
        public string FirmwareInstructionsText => GetFirmwareUpdateInstructionsText();

        /// <summary>
        /// Matches UpgradeFirmware, which reinstalls when no update is available.
        /// </summary>
        public string FirmwareInstallButtonText => FirmwareUpdateAvailable ? "Update firmware" : "Re-install firmware";
        public string FirmwareUpdateStatusText => SelectedDevice?.StatusMessage;
        public string WifiDeviceInstructionsTitle => "Connect device via USB";
        public string WifiDeviceInstructionsDescription => "You need to connect your device via USB in order to update or re-install firmware.";
        
        /// <summary>
        /// This is async void so a UI event can call it, which means every exception must be caught
        /// here. An ErrorCodeException is shown with its own code, and anything else under the
        /// generic firmware-update code. With FirmwareUpdateAvailable false, forceReinstall is true
        /// and InstallLatestFirmware skips its CanUpgradeFirmware check.
        /// </summary>
        public async void UpgradeFirmware()
        {
            try
            {
                await InstallLatestFirmware(!FirmwareUpdateAvailable);
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e, this.transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED, e, this.transform);
            }
        }
        
        /// <summary>
        /// Uses the same error handling as UpgradeFirmware, but no panel state is toggled while the
        /// device call runs.
        /// </summary>
        public async void SetSensorsToBoot()
        {
            try
            {
                await SelectedDevice.SetSensorsToBoot();
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e, this.transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_SET_SENSORS_TO_BOOT_FAILED, e, this.transform);
            }
        }
        
        /// <summary>
        /// Always forced, so the CanUpgradeFirmware check in InstallLatestFirmware never refuses
        /// it.
        /// </summary>
        public async void ReinstallFirmware()
        {
            try
            {
                await InstallLatestFirmware(true);
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e, this.transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED, e, this.transform);
            }
        }
        
        /// <summary>
        /// Picks the release-notes article matching the device's input kind. Any other kind throws
        /// NotSupportedException, which this method does not catch.
        /// </summary>
        public void OpenLatestReleaseNotes()
        {
            HelpArticles helpArticle;
            switch (DeviceLibraryHelper.GetInputDevice(SelectedDevice))
            {
                case InputDevices.SMART_SUIT_PRO:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_SMARTSUIT;
                    break;
                case InputDevices.SMART_GLOVES:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_SMARTGLOVES;
                    break;
                case InputDevices.COIL_PRO:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_COIL_PRO;
                    break;
                default:
                    throw new NotSupportedException();
            }
            UiUtilities.OpenArticle(helpArticle);
        }
    }
}
