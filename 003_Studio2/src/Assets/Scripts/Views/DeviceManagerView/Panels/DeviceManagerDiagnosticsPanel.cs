/*
 * Diagnostics tab. For a device connected over Wi-Fi it attaches a live diagnostics entry for a
 * glove or a suit, and for a glove-ready suit also for each attached glove. Right-hand gloves get
 * a mirrored glove image. The device's error type becomes a DeviceErrorInfo, which drives the
 * error box and its help-article button. The tab also runs USB log-file generation with a timeout;
 * a single status string both disables the generate button and replaces its label while
 * generating, in bootloader mode or during a USB command.
 */
using System;
using System.Threading;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Entities.Persistence.Notifications;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using DeviceLibrary;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using UnityEngine;
using DeviceLibrary.Helpers;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerDiagnosticsPanel : DeviceManagerBasePanel
    {
        #region Inspector fields

        [SerializeField]
        private SmartgloveDiagnosticsEntry smartgloveDiagnosticsEntry;
        [SerializeField]
        private SmartsuitDiagnosticsEntry smartsuitDiagnosticsEntry;
        //Diagnostics for the gloves attached to a glove-ready suit
        [SerializeField]
        private SmartgloveDiagnosticsEntry suitGloveReadyLeftDiagnosticsEntry;
        [SerializeField]
        private SmartgloveDiagnosticsEntry suitGloveReadyRightDiagnosticsEntry;

        #endregion

        #region Constants

        /// <summary>
        /// In milliseconds: 60000 gives log generation one minute before the token cancels.
        /// </summary>
        private const int DEVICE_LOG_FILE_GENERATION_TIMEOUT = 60000;
        /// <summary>
        /// Right gloves use the negatives of these two values: scale 1 becomes -1, mirroring the
        /// image horizontally, and a rotation of 20 becomes -20 degrees.
        /// </summary>
        private const float GLOVE_PARENT_SCALE_X = 1f;
        private const float GLOVE_ROTATION_Z = 20f;
        #endregion
        
        #region Private fields

        /// <summary>
        /// Null when the device has no error. It is rebuilt by UpdateDeviceError on every refresh.
        /// </summary>
        private DeviceErrorInfo _deviceError;
        
        #endregion

        #region Public properties
        public bool IsGloveReadySuit { get; private set; }
        public bool ShowErrorInfoContainer => _deviceError != null;
        public bool ShowErrorInfoActionButton => _deviceError?.ShowActionButton == true;
        public bool HasInvalidSmartglovesPair { get; private set; }
        /// <summary>
        /// Interactable only when GetUSBLogGenerationStatus gives null or blank text, meaning
        /// nothing blocks generation.
        /// </summary>
        public bool IsGenerateUSBLogFileButtonInteractable => string.IsNullOrWhiteSpace(GetUSBLogGenerationStatus());
        public bool IsGeneratingUSBLogFile { get; private set; }
        public string LogFileFolderPath => StudioRuntimeUnity.UsbLogFilePath;
        public string ErrorInfoTitle => _deviceError?.ErrorTitle;
        public string ErrorInfoDescription => _deviceError?.ErrorDescription;
        public string ErrorInfoButtonText => _deviceError?.ActionButtonText;
        /// <summary>
        /// Falls back to the default label when no status text applies.
        /// </summary>
        public string GenerateUSBLogFileButtonText => GetUSBLogGenerationStatus() ?? "Generate log file";
        #endregion

        #region Public methods

        /// <summary>
        /// The base runs first, so SelectedDevice is set before the entries and the error are
        /// rebuilt. Both main entries and the glove-ready flags are cleared each time. Only a
        /// device connected over Wi-Fi gets live diagnostics; otherwise the entries stay reset.
        /// </summary>
        public override void SetSelectedDevice(IJalvorixDevice device)
        {
            base.SetSelectedDevice(device);
            smartgloveDiagnosticsEntry.ResetDiagnosticDevice();
            smartsuitDiagnosticsEntry.ResetDiagnosticDevice();
            IsGloveReadySuit = false;
            HasInvalidSmartglovesPair = false;
            if (device.IsWiFiConnected)
            {
                // The generic family picks the entry, and the exact model picks the side. Example:
                // a right-hand mocap glove passes true, which mirrors the glove image.
                switch (device.InputDeviceGeneric)
                {
                    case DeviceLibrary.InputDevices.MocapHandGlove:
                        smartgloveDiagnosticsEntry.SetLiveDiagnosticsDevice(device);
                        SetSmartgloveDiagnosticsEntry(device.InputDevice == DeviceLibrary.InputDevices.MocapHandGloveRight);
                        break;    
                    case DeviceLibrary.InputDevices.WhiteHandGlove:
                        smartgloveDiagnosticsEntry.SetLiveDiagnosticsDevice(device);
                        SetSmartgloveDiagnosticsEntry(device.InputDevice == DeviceLibrary.InputDevices.WhiteHandGloveRight);
                        break;    
                    case DeviceLibrary.InputDevices.Smartsuit:

                        smartsuitDiagnosticsEntry.SetLiveDiagnosticsDevice(device);
                        // Only the glove-ready suit model also wires up the two attached-glove
                        // entries.
                        if (device.InputDevice == DeviceLibrary.InputDevices.SmartsuitMocapGloveReady)
                        {
                            SetAsGloveReadySuit(device);
                        }
                        break;
                }
            }
            UpdateDeviceError();
            // Selecting a device clears the generating state, which re-enables the generate
            // button.
            SetIsGeneratingUSBLogFile(false);
        }

        /// <summary>
        /// Mirrors the container on X and sets the Z rotation while keeping the Y and Z scale. Left
        /// gives scale 1 and 20 degrees; right gives scale -1 and -20 degrees.
        /// </summary>
        private void SetSmartgloveDiagnosticsEntry(bool isRight)
        {
            //Set glove to correct side and align
            var containerTransform = smartgloveDiagnosticsEntry.gloveContainer.transform;
            var scale = isRight ? -GLOVE_PARENT_SCALE_X : GLOVE_PARENT_SCALE_X;
            containerTransform.localScale = new Vector3(scale, containerTransform.localScale.y, containerTransform.localScale.z);
            var rotation = isRight ? -GLOVE_ROTATION_Z : GLOVE_ROTATION_Z;
            smartgloveDiagnosticsEntry.gloveContainer.transform.rotation = Quaternion.Euler(containerTransform.rotation.x, containerTransform.rotation.y, rotation);
        }

        /// <summary>
        /// Does the same clearing as SetSelectedDevice, without attaching any live device.
        /// </summary>
        public override void ResetPanel()
        {
            base.ResetPanel();
            smartgloveDiagnosticsEntry.ResetDiagnosticDevice();
            smartsuitDiagnosticsEntry.ResetDiagnosticDevice();
            IsGloveReadySuit = false;
            HasInvalidSmartglovesPair = false;
            UpdateDeviceError();
            SetIsGeneratingUSBLogFile(false);
        }

        public override void RefreshDeviceValues()
        {
            base.RefreshDeviceValues();
            smartgloveDiagnosticsEntry.RefreshUIValues();
            smartsuitDiagnosticsEntry.RefreshUIValues();
            UpdateDeviceError();
        }
        
        private void UpdateDeviceError()
        {
            // A new DeviceErrorInfo is built from the error type only when the device reports an
            // error. Otherwise the error box hides.
            _deviceError = SelectedDevice?.HasError == true ? new DeviceErrorInfo(SelectedDevice.ErrorType) : null;
            RaiseOnValueChanged();
        }
        
        private void SetIsGeneratingUSBLogFile(bool isGeneratingLog)
        {
            IsGeneratingUSBLogFile = isGeneratingLog;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The invalid-pair flag comes from the helper. Each side tries the mocap glove model
        /// first, then the white glove model; a side with neither gets no SetLiveDiagnosticsDevice
        /// call.
        /// </summary>
        private void SetAsGloveReadySuit(IJalvorixDevice device)
        {
            IsGloveReadySuit = true;
            HasInvalidSmartglovesPair = JalvorixDeviceHelper.HasInvalidSmartglovesPair(device, out var leftGlove, out var rightGlove);
            if (device.TryGetChildInputDevice(DeviceLibrary.InputDevices.MocapHandGloveLeft, out var left)
                || device.TryGetChildInputDevice(DeviceLibrary.InputDevices.WhiteHandGloveLeft, out left))
            {
                suitGloveReadyLeftDiagnosticsEntry.SetLiveDiagnosticsDevice(left);
            }
            if (device.TryGetChildInputDevice(DeviceLibrary.InputDevices.MocapHandGloveRight, out var right)
                || device.TryGetChildInputDevice(DeviceLibrary.InputDevices.WhiteHandGloveRight, out right))
            {
                suitGloveReadyRightDiagnosticsEntry.SetLiveDiagnosticsDevice(right);
            }
        }

        /// <summary>
        /// The order sets the label: generation shows the device's status message, then bootloader
        /// mode, then a busy USB command. Null means the button is free.
        /// </summary>
        private string GetUSBLogGenerationStatus()
        {
            if (IsGeneratingUSBLogFile)
            {
                return SelectedDevice.StatusMessage;
            }
            if (IsUSBDeviceInBootloaderMode)
            {
                return "Not available in bootloader mode";
            }
            if (IsPerformingUSBCommand)
            {
                return "Please wait";
            }

            return null;
        }

        #endregion

        #region Button handling
        public void OpenLogFileFolder()
        {
            StudioRuntimeUnity.OpenUsbDeviceLogFilesFolder();
        }

        /// <summary>
        /// Being async void, no caller can await it. Any exception from generation is caught here
        /// and shown as an error popup, and finally always clears the generating state.
        /// </summary>
        public async void GenerateUSBLogFile()
        {
            try
            {
                SetIsGeneratingUSBLogFile(true);

                MixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.USB_DEVICE_LOG_FILE_REQUESTED);
                // The source cancels its token after the timeout and is disposed when generation
                // ends.
                using (var cancellationTokenSource =
                       new CancellationTokenSource(DEVICE_LOG_FILE_GENERATION_TIMEOUT))
                {
                    var filePath = await SelectedDevice.GenerateLogFile(cancellationTokenSource.Token);
                    Logger.Information("USB device log file generated at {FilePath}", filePath);
                    // The notification's action opens the generated file.
                    NotificationSystem.Log("Device log file generated", NotificationType.INFO, "Open file", () => Jalvorix.CrossPlatform.OpenFile(filePath));
                }
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_GENERATE_LOGFILE_FAILED,
                    e, transform);
            }
            finally
            {
                SetIsGeneratingUSBLogFile(false);
            }
        }

        public void ErrorInfoButtonClick()
        {
            // Relies on _deviceError being set. ShowErrorInfoActionButton is false while it is
            // null.
            UiUtilities.OpenArticle(_deviceError.HelpArticle);
        }
        #endregion
    }
}
