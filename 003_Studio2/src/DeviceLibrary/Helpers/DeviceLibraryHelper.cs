/*
 * Sorts input devices into InputDevices kinds and broader InputDeviceTypes, and derives view
 * names, diagnostics and firmware-update rules from them. GetInputDevice is the root: it maps a
 * device object to a kind, and the type, diagnostics and display-name methods all start from that
 * kind. Suit and glove membership rests on IsSmartsuitPro and IsSmartglove, which the type and
 * name methods check before their own switches. The DeviceError methods work apart from the kinds.
 */
using System;
using Entities.Animation.Actions.LiveActions;
using Entities.Components.LiveInput;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using StudioRuntimes.JalvorixDevices;

namespace DeviceLibrary.Helpers
{
    /// <summary>What kind of device an input is, and what the program can do with each kind.</summary>
    public static class DeviceLibraryHelper
    {
        /// <summary>The kind of a device, a live action (by its live input) or a live input component.</summary>
        public static InputDevices GetInputDevice(this IInputDevice device, bool fromLiveInput = false)
        {
            // Cases are tested top to bottom, so an object that is both an IJalvorixDevice and a
            // component reports its device's own kind.
            switch (device)
            {
                case IJalvorixDevice jalvorixDevice:
                    return jalvorixDevice.InputDevice;
                case BaseLiveAction liveAction:
                    // Recurses on the action's live input component; if there is none, the null
                    // matches no type case and gives NONE.
                    return GetInputDevice(liveAction.GetLiveInputComponent<BaseLiveInputComponent>());
                case SmartglovesComponent glove:
                    return glove.IsRight ? InputDevices.SmartgloveRight : InputDevices.SmartgloveLeft;
                case GolemComponent:
                    return InputDevices.Golem;
                case BodyCaptureComponent:
                    return InputDevices.SMART_SUIT_PRO;
                case CoilProComponent:
                    return InputDevices.COIL_PRO;
                case FaceCaptureComponent:
                    return InputDevices.MetaPeripheral_Face;
                default:
                    return InputDevices.NONE;
            }
        }

        public static InputDeviceTypes GetInputDeviceType(this IInputDevice device) => GetInputDeviceType(GetInputDevice(device));

        public static InputDeviceTypes GetInputDeviceType(InputDevices inputDevice)
        {
            // Golem is grouped with the suits here, so it shows as a "Body" type, yet
            // IsSmartsuitPro and HasDeviceDiagnostics leave it out.
            if (IsSmartsuitPro(inputDevice) || inputDevice == InputDevices.Golem)
                return InputDeviceTypes.SUIT;
            // Among glove kinds, the hand side comes from the end of the enum name, through
            // IsRightHand.
            if (IsSmartglove(inputDevice))
                return IsRightHand(inputDevice) ? InputDeviceTypes.RIGHT_HAND : InputDeviceTypes.LEFT_HAND;
            switch (inputDevice)
            {
                // Three spellings of the Coil Pro kind map to one type.
                case InputDevices.COIL_PRO:
                case InputDevices.CoilPro:
                case InputDevices.COIL_PRO_BT:
                    return InputDeviceTypes.COIL_PRO;
                case InputDevices.MetaPeripheral_Face:
                    return InputDeviceTypes.FACECAP;
                default:
                    return InputDeviceTypes.NONE;
            }
        }

        /// <summary>
        /// A fixed list of suit kinds, glove-ready ones included; a new suit kind counts only once
        /// it is added here.
        /// </summary>
        public static bool IsSmartsuitPro(InputDevices inputDevice) => inputDevice is InputDevices.SMART_SUIT_PRO or InputDevices.SmartSuit or InputDevices.Smartsuit
            or InputDevices.SmartsuitPro1 or InputDevices.SMARTSUIT_PRO_2 or InputDevices.SmartsuitMocapGloveReady or InputDevices.GLOVE_READY or InputDevices.SmartsuitPro2Gloves;

        /// <summary>
        /// Name-based: any kind whose name contains "glove" in any case, minus the suit kinds, plus
        /// SMART_GLOVES and SMART_GLOVES_1 named outright. For example, SmartsuitMocapGloveReady
        /// contains "Glove" but is a suit, so it is not a glove.
        /// </summary>
        public static bool IsSmartglove(InputDevices inputDevice) => inputDevice.ToString().Contains("glove", StringComparison.OrdinalIgnoreCase)
            && !IsSmartsuitPro(inputDevice) || inputDevice is InputDevices.SMART_GLOVES or InputDevices.SMART_GLOVES_1;

        /// <summary>
        /// Only the end of the enum name decides: a name ending in "Right" in any case is the right
        /// hand, and anything else counts as the left.
        /// </summary>
        private static bool IsRightHand(InputDevices inputDevice) => inputDevice.ToString().EndsWith("Right", StringComparison.OrdinalIgnoreCase);

        /// <summary>Devices with sensors (suits and gloves) have sensor diagnostics.</summary>
        public static bool HasDeviceDiagnostics(InputDevices inputDevice) => IsSmartsuitPro(inputDevice) || IsSmartglove(inputDevice);

        public static bool HasDeviceDiagnostics(IInputDevice device) => HasDeviceDiagnostics(GetInputDevice(device));

        /// <summary>The kind of input the device gives, as the views name it.</summary>
        public static string GetInputDeviceTypeDisplayName(this IInputDevice device) => GetInputDeviceType(device) switch
        {
            InputDeviceTypes.SUIT => "Body",
            InputDeviceTypes.LEFT_HAND => "Left hand",
            InputDeviceTypes.RIGHT_HAND => "Right hand",
            InputDeviceTypes.COIL_PRO => "Coil Pro",
            InputDeviceTypes.FACECAP => "Face",
            _ => "Input device",
        };

        public static string GetInputDeviceDisplayName(this IInputDevice device)
        {
            // Suits and gloves are named first, so every glove-ready suit reads "Smartsuit Pro";
            // other kinds fall back to their InputDeviceType.
            InputDevices inputDevice = GetInputDevice(device);
            if (IsSmartsuitPro(inputDevice))
                return "Smartsuit Pro";
            if (IsSmartglove(inputDevice))
                return IsRightHand(inputDevice) ? "Smartglove (right)" : "Smartglove (left)";
            return GetInputDeviceType(inputDevice) switch
            {
                InputDeviceTypes.COIL_PRO => "Coil Pro",
                InputDeviceTypes.FACECAP => "Face capture",
                _ => "Input device",
            };
        }

        /// <summary>A glove's sensor by its MCU sensor type (the sensor's index on the glove).</summary>
        public static SmartgloveMCUSensorName GetSmartgloveSensorName(IMCUSensorData sensor) =>
            Enum.IsDefined(typeof(SmartgloveMCUSensorName), (int)sensor.sensorType) ? (SmartgloveMCUSensorName)sensor.sensorType
                : throw new ArgumentOutOfRangeException(nameof(sensor), $"No Smartglove sensor of type {sensor.sensorType}");

        /// <summary>A suit's sensor by its MCU sensor type (the sensor's index on the suit).</summary>
        public static SmartsuitMCUSensorType GetSmartsuitSensorName(IMCUSensorData sensor) =>
            Enum.IsDefined(typeof(SmartsuitMCUSensorType), (int)sensor.sensorType) ? (SmartsuitMCUSensorType)sensor.sensorType
                : throw new ArgumentOutOfRangeException(nameof(sensor), $"No Smartsuit sensor of type {sensor.sensorType}");

        /// <summary>A device stuck in its bootloader or on old firmware can (and must) be updated; a faulty one cannot.</summary>
        public static bool IsFirmwareUpdateAllowed(DeviceError error) => error is DeviceError.NONE or DeviceError.BOOTLOADER_ACTIVE
            or DeviceError.FIRMWARE_UPDATE_REQUIRED or DeviceError.HUB_SENSOR_VERSION_MISMATCH;

        /// <summary>
        /// Unlike IsFirmwareUpdateAllowed, NONE is left out: a healthy device may update but is not
        /// prompted to, and errors outside these three suggest nothing.
        /// </summary>
        public static bool IsFirmwareUpdateSuggested(this DeviceError error) => error is DeviceError.BOOTLOADER_ACTIVE or DeviceError.FIRMWARE_UPDATE_REQUIRED
            or DeviceError.HUB_SENSOR_VERSION_MISMATCH;

        /// <summary>The device cannot run until updated: its firmware is too old, or its hub and sensors run different versions.</summary>
        public static bool IsFirmwareUpdateRequired(this DeviceError error) => error is DeviceError.FIRMWARE_UPDATE_REQUIRED
            or DeviceError.HUB_SENSOR_VERSION_MISMATCH;
    }
}
