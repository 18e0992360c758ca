using System.Linq;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Managers;

namespace DeviceLibrary.Helpers
{
    /// <summary>Names and states of the program's devices as the views show them.</summary>
    public static class JalvorixDeviceHelper
    {
        /// <summary>The device's own name when the device service knows it, else its live input's name.</summary>
        public static string GetDisplayName(IInputDevice inputDevice, IJalvorixDeviceManager deviceManager, bool includeDeviceID)
        {
            string name = inputDevice is IJalvorixDevice device ? device.DisplayName
                : inputDevice.DeviceID != null && deviceManager != null && deviceManager.TryGetDevice(inputDevice.DeviceID, out IJalvorixDevice known) ? known.DisplayName
                : inputDevice switch
                {
                    BaseLiveAction liveAction => liveAction.name,
                    EntityComponent component => component.entity?.name,
                    _ => null,
                } ?? DeviceLibraryHelper.GetInputDeviceDisplayName(inputDevice);
            return includeDeviceID && !string.IsNullOrEmpty(inputDevice.DeviceID) ? $"{name} ({inputDevice.DeviceID})" : name;
        }

        public static string GetDeviceDisplayName(this IJalvorixDevice device, bool includeDeviceID) => includeDeviceID ? device.DisplayNameWithID : device.DisplayName;

        public static string GetDeviceConnectionChangedMessage(this IJalvorixDevice device, bool added, ConnectionType connectionType) =>
            GetDeviceConnectionChangedMessage(device.DisplayName, added, connectionType);

        public static string GetDeviceConnectionChangedMessage(string deviceName, bool added, ConnectionType connectionType) =>
            $"{deviceName} {(added ? "connected" : "disconnected")} ({(connectionType == ConnectionType.USB ? "USB" : "Wi-Fi")})";

        /// <summary>Still starting up: not initialised and without an error yet.</summary>
        public static bool IsDeviceLoading(this IJalvorixDevice device) => !device.InitializedSuccessfully && !device.HasError;

        public static bool GetShowStatusMessage(this IJalvorixDevice device) => device.HasError || IsDeviceLoading(device);

        /// <summary>A pair of gloves is invalid unless it is a left and a right glove of the same firmware release.</summary>
        public static bool IsInvalidSmartglovesPair(IJalvorixDevice left, IJalvorixDevice right) =>
            left == null || right == null
            || DeviceLibraryHelper.GetInputDeviceType(left.InputDevice) != InputDeviceTypes.LEFT_HAND
            || DeviceLibraryHelper.GetInputDeviceType(right.InputDevice) != InputDeviceTypes.RIGHT_HAND
            || left.CurrentHubVersion.Value >> 16 != right.CurrentHubVersion.Value >> 16;

        /// <summary>For a glove-ready suit: whether the gloves attached to it make an invalid pair.</summary>
        public static bool HasInvalidSmartglovesPair(IJalvorixDevice suit, out IJalvorixDevice left, out IJalvorixDevice right)
        {
            left = suit.ChildDevices.FirstOrDefault(d => DeviceLibraryHelper.GetInputDeviceType(d.InputDevice) == InputDeviceTypes.LEFT_HAND);
            right = suit.ChildDevices.FirstOrDefault(d => DeviceLibraryHelper.GetInputDeviceType(d.InputDevice) == InputDeviceTypes.RIGHT_HAND);
            return (left != null || right != null) && IsInvalidSmartglovesPair(left, right);
        }
    }
}
