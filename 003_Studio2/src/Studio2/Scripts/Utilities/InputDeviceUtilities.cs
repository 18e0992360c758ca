/*
 * Extension methods that connect studio-side device records and UI to the runtime device manager.
 * They resolve a device record to a typed runtime device, pick icons and status colour tags, and
 * wrap device actions with tracking and error codes. Most lookups go through
 * StudioRuntimeUnity.JalvorixDeviceManager, while icon lookups index collections held in
 * StudioIconManager.Config.deviceIcons. The async actions await the device call before tracking,
 * and they turn any failure into an ErrorCodeException. ResetEMF and HasInvalidSmartglovesPair
 * both start from a NewtonComponent's paired left and right smartglove records and resolve them to
 * devices through TryGetDevice.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using EntityTypes;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    public static class InputDeviceUtilities
    {
        /// <summary>
        /// Resolves the record by its DeviceID, then returns the first T among three candidates, in
        /// order: the resolved device itself, its WiFiDevice, then its USBDevice. For example,
        /// asking for ISmartgloveDevice yields the resolved device if it implements that interface,
        /// otherwise whichever connection-specific device does. device is left as default whenever
        /// false is returned.
        /// </summary>
        public static bool TryGetDevice<T>(this IJalvorixDeviceManager deviceManager, IInputDevice inputDevice, out T device) where T : IInputDevice
        {
            device = default;

            // A null record or a null DeviceID both count as not found, so the manager is never
            // queried with a null id.
            if (inputDevice?.DeviceID == null || !deviceManager.TryGetDevice(inputDevice.DeviceID, out var jalvorixDevice))
            {
                return false; // no device found
            }

            if (jalvorixDevice is T deviceResume)
            {
                device = deviceResume;
                return true;
            }

            // Reached only when the combined device is not a T; if both connection-specific
            // devices match, WiFi is returned ahead of USB.
            if (jalvorixDevice.WiFiDevice is T wifiDevice)
            {
                device = wifiDevice;
                return true;
            }

            if (jalvorixDevice.USBDevice is T usbDevice)
            {
                device = usbDevice;
                return true;
            }

            return false; // no match
        }

        /// <summary>
        /// Same lookup against the shared runtime manager; HasInvalidSmartglovesPair resolves its
        /// glove records through this form.
        /// </summary>
        public static bool TryGetDevice<T>(this IInputDevice inputDevice, out T device) where T : IInputDevice
        {
            return TryGetDevice(StudioRuntimeUnity.JalvorixDeviceManager, inputDevice, out device);
        }

        public static string GetDisplayName(this IInputDevice inputDevice, bool includeDeviceID = true)
        {
            return JalvorixDeviceHelper.GetDisplayName(inputDevice, StudioRuntimeUnity.JalvorixDeviceManager, includeDeviceID);
        }

        public static Sprite GetInputDeviceTypeIcon(this IInputDevice device, SpriteSizes size = SpriteSizes.SMALL)
        {
            // A runtime device is mapped through its own InputDeviceType property; any other
            // device goes through GetInputDeviceType().
            return device is IJalvorixDevice jalvorixDevice
                ? jalvorixDevice.InputDeviceType.GetInputDeviceTypeIcon(SpriteSizes.SMALL)
                : device.GetInputDeviceType().GetInputDeviceTypeIcon(size);
        }

        public static Sprite GetInputDeviceTypeIcon(this InputDeviceTypes deviceType, SpriteSizes size = SpriteSizes.SMALL)
        {
            // Each size reads its own collection keyed by device type, and a size other than
            // EXTRA_SMALL, SMALL or LARGE throws NotImplementedException.
            return size switch
            {
                SpriteSizes.EXTRA_SMALL => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsExtraSmall[deviceType],
                SpriteSizes.SMALL => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsSmall[deviceType],
                SpriteSizes.LARGE => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsLarge[deviceType],
                _ => throw new NotImplementedException()
            };
        }

        public static Sprite GetInputDeviceIcon(this IInputDevice device, SpriteSizes size = SpriteSizes.SMALL)
        {
            // Runtime devices use their InputDevice value; other devices go through
            // GetInputDevice(true).
            return device is IJalvorixDevice jalvorixDevice
                ? jalvorixDevice.InputDevice.GetInputDeviceIcon(SpriteSizes.SMALL)
                : device.GetInputDevice(true).GetInputDeviceIcon(size);
        }

        public static Sprite GetInputDeviceIcon(this InputDevices device, SpriteSizes size = SpriteSizes.SMALL)
        {
            return size switch
            {
                SpriteSizes.EXTRA_SMALL => StudioIconManager.Config.deviceIcons.inputDeviceIconsExtraSmall[device], // EXTRA_SMALL
                SpriteSizes.SMALL => StudioIconManager.Config.deviceIcons.inputDeviceIconsSmall[device], // SMALL
                SpriteSizes.LARGE => StudioIconManager.Config.deviceIcons.inputDeviceIconsLarge[device], // LARGE
                _ => throw new NotImplementedException()
            };
        }

        public static string GetDeviceConnectionChangedMessage(this UILiveInput liveInput, bool actionAdded)
        {
            // The message text uses the live input's device description and always reports the
            // change as a WiFi connection.
            return JalvorixDeviceHelper.GetDeviceConnectionChangedMessage(liveInput.InputDevice.GetDescription(), actionAdded, ConnectionType.WiFi);
        }

        public static async Task SetBoostModeEnabled(this IJalvorixDevice device, bool enableBoostMode, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            // If the UI context manager reports the action as blocked in its current state, the
            // method returns without touching the device or tracking anything.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false))
            {
                return; // block action
            }

            try
            {
                // Tracking runs only after the awaited call completes, so a failed toggle is never
                // recorded. The tracking call is inside the same try, so its own failure is also
                // reported under the boost-mode error code.
                await device.SetBoostModeEnabled(enableBoostMode);
                mixPanelTrackingManager.TrackBoostModeToggled(enableBoostMode);
            }
            catch (Exception e)
            {
                throw new ErrorCodeException(UI.MessageBox.ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, e);
            }
        }

        /// <summary>
        /// Follows the same pattern as SetBoostModeEnabled but without the UI-state check: await
        /// the rename, track it, and wrap any failure in DEVICE_RENAME_FAILED.
        /// </summary>
        public static async Task RenameDevice(this IJalvorixDevice device, string newName, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            try
            {
                await device.RenameDevice(newName);
                mixPanelTrackingManager.TrackDeviceRenamed(device);
            }
            catch (Exception e)
            {
                throw new ErrorCodeException(UI.MessageBox.ErrorCode.DEVICE_RENAME_FAILED, e);
            }
        }

        /// <summary>
        /// Sends an EMF reset to each paired smartglove that resolves to an ISmartgloveDevice, left
        /// then right, awaiting each in turn. One reset hand is enough for the success
        /// notification; the error notification appears only when neither hand was reset. An
        /// exception from either EMFReset propagates and skips both notifications.
        /// </summary>
        public static async Task ResetEMF(this NewtonComponent newton)
        {
            bool resetPerformed = false;
            
            if (newton.TryGetPairedSmartgloveLeft(out var smartgloveLeft, true)
                && StudioRuntimeUnity.JalvorixDeviceManager.TryGetDevice(smartgloveLeft.device, out ISmartgloveDevice deviceHandLeft))
            {
                await deviceHandLeft.EMFReset();
                resetPerformed = true;
            }

            if (newton.TryGetPairedSmartgloveRight(out var smartgloveRight, true)
                && StudioRuntimeUnity.JalvorixDeviceManager.TryGetDevice(smartgloveRight.device, out ISmartgloveDevice deviceHandRight))
            {
                await deviceHandRight.EMFReset();
                resetPerformed = true;
            }
            if (resetPerformed)
            {
                NotificationSystem.Log($"Coil Pro re-initialized for <b>{newton.entity.name}</b>");
            }
            else
            {
                NotificationSystem.Log($"Coil Pro failed to re-initialize for <b>{newton.entity.name}</b>", NotificationType.Error);
            }
        }

        /// <summary>
        /// A null device reads as disconnected. A device whose IsDeviceLoading is true shows as
        /// initializing whatever its Status. Updating and Loading also map to initializing, and any
        /// other unlisted Status throws NotImplementedException.
        /// </summary>
        public static UIColorTags GetDeviceStatusColorTag(this IJalvorixDevice device)
        {
            if (device == null)
            {
                return UIColorTags.InputDeviceStatusDisconnected;
            }
            return device.IsDeviceLoading() ? UIColorTags.InputDeviceStatusInitializing : device.Status switch
            {
                DeviceStatus.Connected => UIColorTags.InputDeviceStatusConnected,
                DeviceStatus.Disconnected => UIColorTags.InputDeviceStatusDisconnected,
                DeviceStatus.Error => UIColorTags.InputDeviceStatusError,
                DeviceStatus.UpdateAvailable => UIColorTags.InputDeviceStatusUpdateAvailable,
                DeviceStatus.Updating => UIColorTags.InputDeviceStatusInitializing,
                DeviceStatus.Loading => UIColorTags.InputDeviceStatusInitializing,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Background counterpart of GetDeviceStatusColorTag, using the same mapping but returning
        /// the Bg variant of each tag.
        /// </summary>
        public static UIColorTags GetDeviceStatusBackgroundColorTag(this IJalvorixDevice device)
        {
            if (device == null)
            {
                return UIColorTags.InputDeviceStatusDisconnectedBg;
            }

            return device.IsDeviceLoading() ? UIColorTags.InputDeviceStatusInitializingBg : device.Status switch
            {
                DeviceStatus.Connected => UIColorTags.InputDeviceStatusConnectedBg,
                DeviceStatus.Disconnected => UIColorTags.InputDeviceStatusDisconnectedBg,
                DeviceStatus.Error => UIColorTags.InputDeviceStatusErrorBg,
                DeviceStatus.UpdateAvailable => UIColorTags.InputDeviceStatusUpdateAvailableBg,
                DeviceStatus.Updating => UIColorTags.InputDeviceStatusInitializingBg,
                DeviceStatus.Loading => UIColorTags.InputDeviceStatusInitializingBg,
                _ => throw new NotImplementedException()
            };
        }

        public static UIColorTags GetUSBDeviceConnectionColorTag(this IJalvorixDevice device)
        {
            // The property pattern fails for null, so both a null device and one without a USB
            // connection get the disconnected tag.
            return device is not {IsUSBConnected: true} ? UIColorTags.InputDeviceStatusDisconnected : UIColorTags.InputDeviceConnectionUSB;
        }

        public static UIColorTags GetWifiDeviceConnectionColorTag(this IJalvorixDevice device)
        {
            // As with USB, both null and not-connected devices fall back to the disconnected tag.
            return device is not {IsWiFiConnected: true} ? UIColorTags.InputDeviceStatusDisconnected : UIColorTags.InputDeviceConnectionWifi;
        }

        /// <summary>
        /// Returns true only when both paired records exist, both resolve to runtime devices, and
        /// JalvorixDeviceHelper.IsInvalidSmartglovesPair flags them. An earlier miss returns false,
        /// which means no invalid pair was found, not that the pair is valid. If only the right
        /// glove fails to resolve, sgLeft stays set even though false is returned.
        /// </summary>
        public static bool HasInvalidSmartglovesPair(this NewtonComponent newtonComponent, out IJalvorixDevice sgLeft, out IJalvorixDevice sgRight)
        {
            sgLeft = null;
            sgRight = null;

            if (!newtonComponent.TryGetPairedSmartgloveLeft(out var leftHandPair, false))
            {
                return false; // no pair left
            }

            if (!newtonComponent.TryGetPairedSmartgloveRight(out var rightHandPair, false))
            {
                return false; // no pair right
            }

            if (!leftHandPair.device.TryGetDevice(out sgLeft) || !rightHandPair.device.TryGetDevice(out sgRight))
            {
                return false; // no proper paired gloves
            }
            
            return JalvorixDeviceHelper.IsInvalidSmartglovesPair(sgLeft, sgRight);
        }
    }
}
