using System.Collections.Generic;
using DeviceLibrary;
using DeviceLibrary.Models;
using EntityTypes;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A device as the program sees it: its hub, sensors, connections and the input it feeds.</summary>
    public interface IJalvorixDevice : IInputDevice
    {
        string DisplayName { get; }
        InputDevices InputDevice { get; }
        InputDeviceTypes InputDeviceType { get; }
        string HubCpuID { get; }
        FirmwareVersion CurrentHubVersion { get; }
        string HubSerialNumber { get; }
        string HubProductionAssemblyNumber { get; }
        bool HasSensors { get; }
        FirmwareVersion CurrentSensorVersion { get; }
        bool HasError { get; }
        DeviceError ErrorType { get; }
        bool InitializedSuccessfully { get; }
        bool HasInvalidSmartglovesPair { get; }
        string LogInfo { get; }
        IJalvorixDevice ParentDevice { get; }
        IReadOnlyList<IJalvorixDevice> ChildDevices { get; }
        bool IsUSBConnected { get; }
        bool IsWiFiConnected { get; }
        IInputDevice GetInputDevice();
        InputDeviceTypes GetInputDeviceType();
    }
}
