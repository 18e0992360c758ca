/*
 * Extends IInputDevice with what device views and the device manager need: identity and names, hub
 * and sensor firmware with the latest versions, health and status, USB and Wi-Fi links, and parent
 * and child devices. Queries are properties. Actions that talk to the device are asynchronous; the
 * Wi-Fi, firmware and log operations take a CancellationToken, and some of them report progress
 * through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Models;
using EntityTypes;
using EntityTypes.LiveInputFrames;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A device as the program sees it: its hub, sensors, connections and the input it feeds, and what the
    /// device manager does with it (rename, boost mode, Wi-Fi, firmware, log files).</summary>
    public interface IJalvorixDevice : IInputDevice
    {
        event EventHandler onDeviceUpdated;
        /// <summary>
        /// The ConnectionType events name the link, USB or Wi-Fi, that was initialised, added or
        /// removed.
        /// </summary>
        event EventHandler<ConnectionType> onDeviceInitialized;
        event EventHandler<ConnectionType> onDeviceTypeAdded;
        event EventHandler<ConnectionType> onDeviceTypeRemoved;
        event EventHandler onEmfResidualStateChanged;

        string DisplayName { get; }
        string DisplayNameWithID { get; }
        string DeviceName { get; }
        InputDevices InputDevice { get; }
        /// <summary>
        /// InputDevice names the exact model and side, while InputDeviceGeneric names only the
        /// family.
        /// </summary>
        InputDevices InputDeviceGeneric { get; }
        InputDeviceTypes InputDeviceType { get; }
        string HubCpuID { get; }
        FirmwareVersion CurrentHubVersion { get; }
        string HubSerialNumber { get; }
        string HubProductionAssemblyNumber { get; }
        bool HasSensors { get; }
        FirmwareVersion CurrentSensorVersion { get; }
        bool HasError { get; }
        DeviceError ErrorType { get; }
        DeviceStatus Status { get; }
        string StatusMessage { get; }
        bool InitializedSuccessfully { get; }
        bool HasInitialized { get; }
        bool IsInitializing { get; }
        bool RequiresReboot { get; }
        bool HasInvalidSmartglovesPair { get; }
        string LogInfo { get; }
        IJalvorixDevice ParentDevice { get; }
        /// <summary>
        /// TryGetChildInputDevice searches this list by InputDevice.
        /// </summary>
        IReadOnlyList<IJalvorixDevice> ChildDevices { get; }
        bool IsUSBConnected { get; }
        bool IsWiFiConnected { get; }
        /// <summary>
        /// Give the input device behind each link, alongside the IsUSBConnected and IsWiFiConnected
        /// flags.
        /// </summary>
        IInputDevice WiFiDevice { get; }
        IInputDevice USBDevice { get; }
        bool IsPerformingUSBCommand { get; }
        bool IsInBootloaderMode { get; }

        FirmwareVersion LatestHubVersion { get; }
        FirmwareVersion LatestSensorVersion { get; }
        bool HasNewHubFirmware { get; }
        bool HasNewSensorFirmware { get; }
        bool HasNewFirmware { get; }
        bool CanUpgradeFirmware { get; }
        /// <summary>
        /// The text to show when CanUpgradeFirmware is false.
        /// </summary>
        string CannotUpgradeFirmwareReason { get; }

        bool SupportsCustomName { get; }
        bool SupportsBoostMode { get; }
        bool IsBoostModeEnabled { get; }
        bool SupportsNetworkConfiguration { get; }
        bool CanConfigureNetwork { get; }
        NetworkConfiguration NetworkConfiguration { get; }
        IReadOnlyList<WifiScanData> ScannedWifiNetworks { get; }
        bool HasWifiSensorData { get; }
        bool HasBadEmfResidualState { get; }

        IInputDevice GetInputDevice();
        InputDeviceTypes GetInputDeviceType();
        bool TryGetChildInputDevice(InputDevices inputDevice, out IJalvorixDevice childDevice);
        IMCUSensorData[] GetIMUSensorData();
        bool IsSANESmartglove();
        IEnumerable<SecurityType> GetSupportedSecurityTypes();

        Task RenameDevice(string name);
        Task SetBoostModeEnabled(bool enabled);
        Task ScanForWifiNetworks(CancellationToken cancellationToken);
        /// <summary>
        /// ConnectToWifiNetwork takes a full NetworkConfiguration and calls onConnectedToDevice
        /// partway through. AutoConnectToWifiNetwork takes only an AutoWifiConnectInput and reports
        /// each step through onStatusChanged.
        /// </summary>
        Task<WifiConnectResult> ConnectToWifiNetwork(NetworkConfiguration configuration, Action onConnectedToDevice, CancellationToken cancellationToken);
        Task<WifiConnectResult> AutoConnectToWifiNetwork(AutoWifiConnectInput input, Action<AutoWifiConnectStatus> onStatusChanged, CancellationToken cancellationToken);
        /// <summary>
        /// The two callbacks tell the caller which parts, hub or sensors, are about to be flashed.
        /// </summary>
        Task<UpdateFirmwareResult> UpdateFirmware(bool forceReinstall, Action onHubUpdateRequested, Action onSensorUpdateRequested, CancellationToken cancellationToken);
        Task SetSensorsToBoot();
        Task<string> GenerateLogFile(CancellationToken cancellationToken);
    }
}
