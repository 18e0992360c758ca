/*
 * Backs the device information part of the device manager. It picks the help article for the
 * selected device, exposes display values for the device name and boost mode, and runs rename and
 * boost-mode requests. Each request has its own busy flag, set before the device call and cleared
 * in finally. Every flag change calls RaiseOnValueChanged so the bound UI disables the matching
 * control while the request runs.
 */
using System;
using Assets.Studio2.Scripts.UI;
using DeviceLibrary;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes.JalvorixDevices;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerInfoPanel : DeviceManagerBasePanel
    {
        /// <summary>
        /// Assigned in the Unity inspector; it receives the device-specific help article whenever a
        /// device is selected.
        /// </summary>
        [SerializeField] private HelpLink _helpLinkContainer;

        /// <summary>
        /// True while a boost-mode request is pending; ResetPanel does not clear it.
        /// </summary>
        private bool _isBoostModeBeingToggled = false;

        #region panel overrides

        public override void SetSelectedDevice(IJalvorixDevice device)
        {
            // The base call runs first so that SelectedDevice and IsUSBDevice describe the new
            // device before the values below are computed from them.
            base.SetSelectedDevice(device);
            IsCoilProUSB = IsUSBDevice && SelectedDevice.InputDevice == InputDevices.COIL_PRO;
            _helpLinkContainer.SetHelpArticle(GetHelpArticle());
            RaiseOnValueChanged();
        }

        public override void ResetPanel()
        {
            // Clears the rename flag and the USB flag; the boost-toggle flag is left as it is.
            base.ResetPanel();
            IsSettingDeviceName = false;
            IsCoilProUSB = false;
            RaiseOnValueChanged();
        }

        #endregion
        
        #region UI Fields/Actions/Methods

        private void IsDeviceNameBeingSet(bool beingSet)
        {
            IsSettingDeviceName = beingSet;
            RaiseOnValueChanged();
        }
        
        private void IsBoostModeBeingToggled(bool beingToggled)
        {
            _isBoostModeBeingToggled = beingToggled;
            RaiseOnValueChanged();
        }

        private HelpArticles GetHelpArticle()
        {
            // A null device makes the switch input null, which falls to the default guides
            // article. Several glove variants share one article, and one other variant maps to the
            // suit article.
            return SelectedDevice?.InputDevice switch
            {
                InputDevices.SMART_SUIT_PRO or InputDevices.COIL_PRO_BT =>
                    HelpArticles.GETTING_STARTED_SMARTSUITPRO,
                InputDevices.SMART_GLOVES or InputDevices.SMART_GLOVES_BOOT or 
                    InputDevices.SMART_GLOVES_BOOTLOADER or InputDevices.SMART_GLOVES_CRITICAL_BOOTLOADER or
                    InputDevices.SMART_GLOVES_1 =>
                    HelpArticles.GETTING_STARTED_SMARTGLOVES,
                InputDevices.GLOVE_READY => HelpArticles.GETTING_STARTED_SMARTSUITPRO_GLOVEREADY,
                InputDevices.COIL_PRO => HelpArticles.COIL_PRO_SETUP_GUIDE,
                _ => HelpArticles.JALVORIX_STUDIO_GUIDES
            };
        }
        
        public bool IsSettingDeviceName { get; private set; }
        public bool IsCoilProUSB { get; private set; }

        /// <summary>
        /// The color tag is chosen from the rename flag, so the name is highlighted while a rename
        /// is pending.
        /// </summary>
        public Color DeviceNameColor =>
            StudioColorManager.GetColor(IsSettingDeviceName 
                ? UIColorTags.RENAME_DEVICE_ENABLED 
                : UIColorTags.DEVICE_INFO_TEXT_COLOR);

        /// <summary>
        /// Empty when the device can be renamed.
        /// </summary>
        public string DeviceRenameTooltip => (!IsRenamable) ? "Device does not support custom user-configured naming." : "";

        /// <summary>
        /// Both boost values read false when no device is selected.
        /// </summary>
        public bool HasDeviceBoostMode => SelectedDevice?.SupportsBoostMode ?? false;
        public bool IsBoostModeEnabled => SelectedDevice?.IsBoostModeEnabled ?? false;
        /// <summary>
        /// Blocked while a toggle is pending or any USB command runs.
        /// </summary>
        public bool IsBoostModeToggleable => !_isBoostModeBeingToggled && !IsPerformingUSBCommand;

        /// <summary>
        /// Renaming is allowed only for a renamable device with no rename pending and no USB
        /// command running.
        /// </summary>
        public bool CanDeviceNameBeChanged => (IsRenamable && !IsSettingDeviceName && !IsPerformingUSBCommand);

        /// <summary>
        /// This is async void for UI events, so all exceptions are caught here and shown as popups.
        /// </summary>
        public async void ToggleBoostMode()
        {
            try
            {
                IsBoostModeBeingToggled(true);
                // Requests the opposite of the boost state read at call time.
                await InputDeviceUtilities.SetBoostModeEnabled(SelectedDevice, !IsBoostModeEnabled, MixPanelTrackingManager);
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e, this.transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, e, this.transform);
            }
            finally
            {
                // Clearing the flag in finally enables the toggle again even after a failure.
                IsBoostModeBeingToggled(false);
            }
        }
        public async void SetDeviceLongName(string newName)
        {
            // If the name is unchanged there is nothing to send, so neither the busy flag nor the
            // change event is touched.
            if (newName == DeviceLongName)
            {
                return;
            }

            try
            {
                IsDeviceNameBeingSet(true);
                // Uses the same popup handling as ToggleBoostMode, with the rename error code as
                // the fallback.
                await InputDeviceUtilities.RenameDevice(SelectedDevice, newName, MixPanelTrackingManager);
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e, this.transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_RENAME_FAILED, e, this.transform);
            }
            finally
            {
                // Clearing the flag in finally restores the name color and re-enables renaming
                // after any outcome.
                IsDeviceNameBeingSet(false);
            }
        }
        
        #endregion
    }
}
