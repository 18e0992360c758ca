/*
 * Turns a DeviceError value into the text and help link that a device error panel shows. The
 * constructor looks the error up in two tables, one of descriptions and one of help articles, and
 * sets every property once, so an instance never changes after it is built. An error with no
 * description gets a generic reboot-and-contact-support message. An error with no help article
 * gets no action button.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI;
using DeviceLibrary;
using Entities.Extensions;
using Studio2.Scripts.UI;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceErrorInfo
    {
        /// <summary>
        /// These shared sentences are spliced into several descriptions below through string
        /// interpolation, so a wording change here reaches every description that uses them.
        /// </summary>
        private const string REBOOT_DEVICE_INSTRUCTIONS =
            "Please unplug the device from the battery, wait 10 seconds, and try again.";

        private const string CONTACT_SUPPORT_INSTRUCTIONS =
            "If the issue continues, please contact support.";

        private const string SUPPORT_FIX_INSTRUCTIONS = "Please contact support to get it fixed.";

        private const string REINSTALL_FIRMWARE_FIX_INSTRUCTIONS =
            "You can try to re-install firmware to fix the issue or contact support.";

        public DeviceError ErrorType { get; }
        /// <summary>
        /// Computed from the error value on each read; it is not cached.
        /// </summary>
        public string ErrorTitle => ErrorType.GetDescription();

        public string ErrorDescription { get; }

        /// <summary>
        /// The constructor always reassigns this from the help-article lookup, so this initial
        /// value is replaced even when no article is found.
        /// </summary>
        public HelpArticles HelpArticle { get; } = HelpArticles.HELP_CENTER_HOME;

        public bool ShowActionButton { get; }

        public string ActionButtonText { get; }

        /// <summary>
        /// Each instance builds its own copy of this table and the one below. Any error value not
        /// listed here falls back to the generic text in the constructor.
        /// </summary>
        private readonly Dictionary<DeviceError, string> _deviceErrorDescriptions = new()
        {
            {DeviceError.UNKNOWN, "The device failed to properly load and initialize. Ensure all devices are up-to-date when plugged in individually."},
            {DeviceError.INITIALIZATION_FAILED, $"The device failed to properly load and initialize. {REBOOT_DEVICE_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.BOOTLOADER_ACTIVE, $"The device started in bootloader mode. {REINSTALL_FIRMWARE_FIX_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.BOOTLOADER_INITIALIZE_FAILED, $"The device failed to initialize in bootloader mode. {REBOOT_DEVICE_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.SENSORS_LOAD_FAILED, $"The sensors failed to properly load. {REBOOT_DEVICE_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.NO_SENSORS_INITIALIZED, $"The device sensors could not be initialized or detected. {REINSTALL_FIRMWARE_FIX_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.SENSORS_INITIALIZE_FAILED, $"Some device sensors could not be initialized or detected. {REBOOT_DEVICE_INSTRUCTIONS} {CONTACT_SUPPORT_INSTRUCTIONS}"},
            {DeviceError.MISSING_CALIBRATION_VALUES, $"One or more sensors are missing calibration values, which will cause bad motion capture data. {SUPPORT_FIX_INSTRUCTIONS}"},
            {DeviceError.HUB_SENSOR_VERSION_MISMATCH, $"Different firmware versions were detected on some sensors. {REINSTALL_FIRMWARE_FIX_INSTRUCTIONS}"},
            {DeviceError.MISSING_PRODUCTION_ASSEMBLY, $"The device is missing its Production Assembly number, which can cause issues such as not being recognized in Jalvorix Studio as the correct device. {SUPPORT_FIX_INSTRUCTIONS}"},
            {DeviceError.MISSING_SERIAL_NUMBER, $"The device is missing its Serial Number, which can cause issues such as not being recognized in Jalvorix Studio as the correct device. {SUPPORT_FIX_INSTRUCTIONS}"},
            {DeviceError.FIRMWARE_UPDATE_REQUIRED, $"The device is running an incompatible firmware version. Plug it in via USB and update to the latest available firmware version."}
        };

        /// <summary>
        /// Whether an error appears here is also what turns the action button on. UNKNOWN,
        /// BOOTLOADER_INITIALIZE_FAILED, HUB_SENSOR_VERSION_MISMATCH and FIRMWARE_UPDATE_REQUIRED
        /// have descriptions but no entry, so their panels show no button.
        /// </summary>
        private readonly Dictionary<DeviceError, HelpArticles> _deviceErrorHelpArticle =
            new()
            {
                {DeviceError.INITIALIZATION_FAILED, HelpArticles.HELP_CENTER_HOME},
                {DeviceError.SENSORS_LOAD_FAILED, HelpArticles.HELP_CENTER_HOME },
                {DeviceError.BOOTLOADER_ACTIVE, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
                {DeviceError.NO_SENSORS_INITIALIZED, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
                {DeviceError.SENSORS_INITIALIZE_FAILED, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
                {DeviceError.MISSING_CALIBRATION_VALUES, HelpArticles.HELP_CENTER_NEW_REQUEST },
                {DeviceError.MISSING_PRODUCTION_ASSEMBLY, HelpArticles.HELP_CENTER_NEW_REQUEST },
                {DeviceError.MISSING_SERIAL_NUMBER, HelpArticles.HELP_CENTER_NEW_REQUEST }
            };


        public DeviceErrorInfo(DeviceError errorType)
        {
            ErrorType = errorType;
            // This fallback is used for errors absent from the description table.
            ErrorDescription = _deviceErrorDescriptions.TryGetValue(errorType, out var description) ? description : "Please unplug the device from the battery, wait 10 seconds, and try again. If you continue to have errors, please contact support.";
            // TryGetValue both decides the button and fills link. On a miss, link is the default
            // HelpArticles value, which HelpArticle then holds while the button stays hidden.
            ShowActionButton = _deviceErrorHelpArticle.TryGetValue(errorType, out var link);
            HelpArticle = link;
            // Only the new-request article reads as a support contact. MISSING_SERIAL_NUMBER maps
            // to HELP_CENTER_NEW_REQUEST and gets a visible "Contact support" button, while
            // BOOTLOADER_ACTIVE maps to the bootloader guide and gets "Find out more". A hidden
            // button still gets "Find out more".
            ActionButtonText = link == HelpArticles.HELP_CENTER_NEW_REQUEST ? "Contact support" : "Find out more";
        }
    }
}
