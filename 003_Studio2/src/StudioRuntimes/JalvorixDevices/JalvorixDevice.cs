/*
 * Adapts a SimulatedDevice from the device service to IJalvorixDevice. Most properties are
 * computed on each read from the device's current state. Only three things are kept here: the last
 * Wi-Fi scan, the last applied network settings and a busy message. The device's Changed event is
 * forwarded as onDeviceUpdated, and onEmfResidualStateChanged is raised only when the glove's EMF
 * state flips. Rename, boost mode and Wi-Fi calls go straight to the device. Firmware updates and
 * log files need the optional USBManager and set the busy message while they run, which Status,
 * StatusMessage and CannotUpgradeFirmwareReason report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Models;
using DeviceLibrary.USB;
using Entities.Connection;
using Entities.Extensions;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Stubs.DeviceService;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A device of the device service as the program sees it.</summary>
    public class JalvorixDevice : IJalvorixDevice
    {
        /// <summary>
        /// Looks up the input device registered under a device id; GetInputDevice calls it with
        /// this device's id.
        /// </summary>
        private readonly Func<string, IInputDevice> _findInputDevice;
        /// <summary>
        /// Optional. Without it the firmware lookups return null, UpdateFirmware throws
        /// FileNotFoundException and GenerateLogFile throws InvalidOperationException.
        /// </summary>
        private readonly USBManager _usbManager;
        /// <summary>
        /// Starts empty, and each scan replaces the list instead of changing it, so a list obtained
        /// earlier keeps the older results.
        /// </summary>
        private List<WifiScanData> _scannedWifiNetworks = new List<WifiScanData>();
        /// <summary>
        /// Set only after ConnectToWifiNetwork joins a network. Once set, NetworkConfiguration
        /// returns it instead of deriving the settings from the device.
        /// </summary>
        private NetworkConfiguration? _appliedNetworkConfiguration;
        /// <summary>
        /// Non-null while a USB command runs. It serves as the busy flag behind
        /// IsPerformingUSBCommand and as the text StatusMessage shows first.
        /// </summary>
        private string _commandStatusMessage;

        public SimulatedDevice device { get; }

        public event EventHandler onDeviceUpdated;
        public event EventHandler<ConnectionType> onDeviceInitialized;
        public event EventHandler<ConnectionType> onDeviceTypeAdded;
        public event EventHandler<ConnectionType> onDeviceTypeRemoved;
        public event EventHandler onEmfResidualStateChanged;

        public JalvorixDevice(SimulatedDevice device, Func<string, IInputDevice> findInputDevice, USBManager usbManager = null)
        {
            this.device = device;
            _findInputDevice = findInputDevice;
            _usbManager = usbManager;
            // Seeded before subscribing, so the first Changed event raises
            // onEmfResidualStateChanged only if the EMF state really differs from its state at
            // construction.
            _hadBadEmfResidualState = HasBadEmfResidualState;
            device.Changed += _ => OnDeviceChanged();
        }

        private bool _hadBadEmfResidualState;

        /// <summary>
        /// Always raises onDeviceUpdated first, then raises onEmfResidualStateChanged only on a
        /// flip. For example, going false→true raises it once, and further changes while the state
        /// stays true do not raise it again.
        /// </summary>
        private void OnDeviceChanged()
        {
            onDeviceUpdated?.Invoke(this, EventArgs.Empty);
            if (_hadBadEmfResidualState == HasBadEmfResidualState)
                return;
            _hadBadEmfResidualState = HasBadEmfResidualState;
            onEmfResidualStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public string DeviceID => device.DeviceId;
        public string DisplayName => device.Name;
        public string DisplayNameWithID => $"{DisplayName} ({DeviceID})";
        public string DeviceName => DeviceLibraryHelper.GetInputDeviceDisplayName(this);
        /// <summary>
        /// Kinds not listed, such as PhoneApp, fall through to the face peripheral.
        /// </summary>
        public InputDevices InputDevice => device.Kind switch
        {
            SimulatedDeviceKind.Suit => InputDevices.SMART_SUIT_PRO,
            SimulatedDeviceKind.GloveLeft => InputDevices.SmartgloveLeft,
            SimulatedDeviceKind.GloveRight => InputDevices.SmartgloveRight,
            SimulatedDeviceKind.CoilPro => InputDevices.COIL_PRO,
            SimulatedDeviceKind.Golem => InputDevices.Golem,
            _ => InputDevices.MetaPeripheral_Face,
        };
        /// <summary>The device's family, whatever its side or version.</summary>
        public InputDevices InputDeviceGeneric => device.Kind switch
        {
            SimulatedDeviceKind.Suit => InputDevices.SmartSuit,
            SimulatedDeviceKind.GloveLeft or SimulatedDeviceKind.GloveRight => InputDevices.SmartGloves,
            SimulatedDeviceKind.CoilPro => InputDevices.CoilPro,
            SimulatedDeviceKind.Golem => InputDevices.Golem,
            _ => InputDevices.MetaPeripheral_Face,
        };
        /// <summary>
        /// Golem shares SUIT with the suit; gloves map by side.
        /// </summary>
        public InputDeviceTypes InputDeviceType => device.Kind switch
        {
            SimulatedDeviceKind.Suit or SimulatedDeviceKind.Golem => InputDeviceTypes.SUIT,
            SimulatedDeviceKind.GloveLeft => InputDeviceTypes.LEFT_HAND,
            SimulatedDeviceKind.GloveRight => InputDeviceTypes.RIGHT_HAND,
            SimulatedDeviceKind.CoilPro => InputDeviceTypes.COIL_PRO,
            _ => InputDeviceTypes.FACECAP,
        };
        public string HubCpuID => device.CpuId;
        /// <summary>
        /// Builds a new FirmwareVersion from the raw hub number on every read; CurrentSensorVersion
        /// does the same for the sensors.
        /// </summary>
        public FirmwareVersion CurrentHubVersion => new FirmwareVersion(device.HubFirmware);
        public string HubSerialNumber => device.SerialNumber;
        public string HubProductionAssemblyNumber => device.AssemblyNumber;
        public bool HasSensors => device.SensorCount > 0;
        public FirmwareVersion CurrentSensorVersion => new FirmwareVersion(device.SensorFirmware);
        /// <summary>
        /// ErrorType checks the bootloader before the versions. The version check drops the low
        /// eight bits of each firmware number, so hub 0x0203 and sensors 0x02FF match, while 0x0203
        /// and 0x0303 are a mismatch. A device without sensors never has a mismatch.
        /// </summary>
        public bool HasError => ErrorType != DeviceError.NONE;
        /// <summary>Sensors waiting in their bootloader must be flashed; hub and sensors otherwise run the same firmware release.</summary>
        public DeviceError ErrorType => device.SensorsInBootloader ? DeviceError.BOOTLOADER_ACTIVE
            : HasSensors && (device.HubFirmware >> 8) != (device.SensorFirmware >> 8) ? DeviceError.HUB_SENSOR_VERSION_MISMATCH : DeviceError.NONE;
        /// <summary>
        /// The first match wins: a running USB command, then an error, then newer firmware, then a
        /// link. For example, a device with a version mismatch shows Updating while a command runs,
        /// and Error when it also has newer firmware.
        /// </summary>
        public DeviceStatus Status => IsPerformingUSBCommand ? DeviceStatus.Updating
            : HasError ? DeviceStatus.Error
            : HasNewFirmware ? DeviceStatus.UpdateAvailable
            : IsUSBConnected || IsWiFiConnected ? DeviceStatus.Connected : DeviceStatus.Disconnected;
        /// <summary>
        /// A running command's text overrides everything else; otherwise the error's description is
        /// shown, else the status's.
        /// </summary>
        public string StatusMessage => _commandStatusMessage ?? (HasError ? ErrorType.GetDescription() : Status.GetDescription());
        /// <summary>The device service reports a device once it has started up, so a known device has initialised.</summary>
        public bool InitializedSuccessfully => !HasError;
        /// <summary>
        /// These are fixed values. HasInitialized is always true, so IsInitializing is always
        /// false, and RequiresReboot and HasInvalidSmartglovesPair are always false.
        /// </summary>
        public bool HasInitialized => true;
        public bool IsInitializing => !HasInitialized;
        public bool RequiresReboot => false;
        public bool HasInvalidSmartglovesPair => false;
        /// <summary>
        /// ToString uses this text, and GenerateLogFile writes it to the log file.
        /// </summary>
        public string LogInfo => $"{InputDevice} {DeviceID} '{DisplayName}' hub {CurrentHubVersion} sensors {CurrentSensorVersion} usb={IsUSBConnected} wifi={IsWiFiConnected}";
        /// <summary>
        /// No parent and no children, so TryGetChildInputDevice always returns false with a null
        /// child.
        /// </summary>
        public IJalvorixDevice ParentDevice => null;
        public IReadOnlyList<IJalvorixDevice> ChildDevices => Array.Empty<IJalvorixDevice>();
        public bool IsUSBConnected => device.OverUsb;
        public bool IsWiFiConnected => device.OverWiFi;
        /// <summary>
        /// The object is its own input device for each link that is up, and null for the others.
        /// </summary>
        public IInputDevice WiFiDevice => IsWiFiConnected ? this : null;
        public IInputDevice USBDevice => IsUSBConnected ? this : null;
        /// <summary>
        /// True exactly between the SetCommandStatus calls that start and end UpdateFirmware or
        /// GenerateLogFile.
        /// </summary>
        public bool IsPerformingUSBCommand => _commandStatusMessage != null;
        public bool IsInBootloaderMode => device.SensorsInBootloader;

        /// <summary>
        /// Falls back to the installed version when there is no USB manager or no matching file, so
        /// the HasNew properties are false in that case. Each read calls FirmwareFile.Latest again.
        /// </summary>
        public FirmwareVersion LatestHubVersion => LatestFirmware("_hub") ?? CurrentHubVersion;
        public FirmwareVersion LatestSensorVersion => LatestFirmware("_sensor") ?? CurrentSensorVersion;
        public bool HasNewHubFirmware => LatestHubVersion > CurrentHubVersion;
        /// <summary>
        /// Devices without sensors never report new sensor firmware, so for them HasNewFirmware
        /// depends only on the hub.
        /// </summary>
        public bool HasNewSensorFirmware => HasSensors && LatestSensorVersion > CurrentSensorVersion;
        public bool HasNewFirmware => HasNewHubFirmware || HasNewSensorFirmware;
        public bool CanUpgradeFirmware => CannotUpgradeFirmwareReason == null;
        /// <summary>
        /// Reasons are checked in order and the first one that fails is returned; null means the
        /// update may start. For example, a phone app on USB still gets the store message. A USB
        /// suit mid-update gets the wait message, which makes a second UpdateFirmware call throw.
        /// </summary>
        public string CannotUpgradeFirmwareReason =>
            device.Kind == SimulatedDeviceKind.PhoneApp ? "The app is updated from its store"
            : !IsUSBConnected ? "Connect the device via USB to update its firmware"
            : IsPerformingUSBCommand ? "Please wait until the current operation has completed"
            : !DeviceLibraryHelper.IsFirmwareUpdateAllowed(ErrorType) ? $"Firmware cannot be installed while: {ErrorType.GetDescription()}"
            : null;

        /// <summary>
        /// PhoneApp is the only kind that cannot be renamed or given Wi-Fi settings.
        /// </summary>
        public bool SupportsCustomName => device.Kind != SimulatedDeviceKind.PhoneApp;
        /// <summary>
        /// Coil Pro, Golem and the phone app have no boost mode.
        /// </summary>
        public bool SupportsBoostMode => device.Kind is SimulatedDeviceKind.Suit or SimulatedDeviceKind.GloveLeft or SimulatedDeviceKind.GloveRight;
        public bool IsBoostModeEnabled => device.BoostMode;
        public bool SupportsNetworkConfiguration => device.Kind != SimulatedDeviceKind.PhoneApp;
        /// <summary>Wi-Fi settings are sent over USB.</summary>
        public bool CanConfigureNetwork => SupportsNetworkConfiguration && IsUSBConnected;
        public IReadOnlyList<WifiScanData> ScannedWifiNetworks => _scannedWifiNetworks;
        public bool HasWifiSensorData => IsWiFiConnected && HasSensors;
        /// <summary>A glove whose coil (EMF) sensor reports saturation tracks the Coil Pro badly.</summary>
        public bool HasBadEmfResidualState => InputDeviceType is InputDeviceTypes.LEFT_HAND or InputDeviceTypes.RIGHT_HAND
            && device.SensorStatusFlags.Length > (int)SmartgloveMCUSensorName.Coil
            && ((MCUSensorStatusFlags)device.SensorStatusFlags[(int)SmartgloveMCUSensorName.Coil]).HasFlag(MCUSensorStatusFlags.EmfSaturated);

        /// <summary>The settings the device runs with: the last ones applied, else its network with the computer's sensor hub port.</summary>
        public NetworkConfiguration NetworkConfiguration => _appliedNetworkConfiguration ?? new NetworkConfiguration
        {
            SSID = device.Ssid,
            SecurityType = device.NearbyNetworks.Any(n => n.Ssid == device.Ssid && n.Password == null) ? SecurityType.NO_SECURITY : SecurityType.WPA2,
            RsiBand = device.NearbyNetworks.Any(n => n.Ssid == device.Ssid && n.Band5GHz) ? RsiBandType.BAND_5GHz : RsiBandType.BAND_24GHz,
            DhcpMode = device.Dhcp ? DhcpMode.AUTO : DhcpMode.MANUAL,
            ReceiverPort = DeviceService.Instance.SensorHubPort ?? 0,
            ReceiverIp = IPAddress.Loopback,
            DeviceIp = IPAddress.TryParse(device.StaticIp ?? "", out var ip) ? ip : IPAddress.Any,
            GatewayIp = IPAddress.Any,
        };

        /// <summary>
        /// Resolves through the lookup delegate, so the result can be an object other than this
        /// one.
        /// </summary>
        public IInputDevice GetInputDevice() => _findInputDevice(DeviceID);
        public InputDeviceTypes GetInputDeviceType() => InputDeviceType;

        public bool TryGetChildInputDevice(InputDevices inputDevice, out IJalvorixDevice childDevice)
        {
            childDevice = ChildDevices.FirstOrDefault(d => d.InputDevice == inputDevice);
            return childDevice != null;
        }

        /// <summary>Each sensor's last report; a sensor waiting in its bootloader sends nothing.</summary>
        public IMCUSensorData[] GetIMUSensorData() =>
            Enumerable.Range(0, device.SensorCount)
                .Select(i => (IMCUSensorData)new MCUSensorReading((byte)i, device.SensorStatusFlags[i], device.SensorsInBootloader))
                .ToArray();

        /// <summary>Smartgloves sold for the SANE kit; none of the device service's gloves are.</summary>
        public bool IsSANESmartglove() => false;

        /// <summary>
        /// Offers every SecurityType value, including NO_SECURITY, for every device kind.
        /// </summary>
        public IEnumerable<SecurityType> GetSupportedSecurityTypes() => Enum.GetValues(typeof(SecurityType)).Cast<SecurityType>();

        /// <summary>A name the device refuses fails the call, as the caller awaits it.</summary>
        public Task RenameDevice(string name) => device.Rename(name) ? Task.CompletedTask
            : Task.FromException(new ArgumentException($"{DisplayName} takes a name of 1 to {SimulatedDevice.MAX_NAME_LENGTH} printable characters, not '{name}'"));

        /// <summary>
        /// As with RenameDevice, a refusal comes back as a faulted task, so it surfaces on await
        /// rather than at the call.
        /// </summary>
        public Task SetBoostModeEnabled(bool enabled) => device.SetBoostMode(enabled) ? Task.CompletedTask
            : Task.FromException(new InvalidOperationException($"{DeviceName} has no boost mode"));

        /// <summary>
        /// Not part of IJalvorixDevice. It passes the settings straight to the device and leaves
        /// the settings that NetworkConfiguration reports unchanged.
        /// </summary>
        public Task<bool> SetWifiSettings(string ssid, string password, bool secured, bool dhcp, string staticIp) =>
            Task.FromResult(device.SetWifi(ssid, password, secured, dhcp, staticIp));

        public Task ScanForWifiNetworks(CancellationToken cancellationToken)
        {
            // Checked once before the scan. The rest runs synchronously, so a cancellation
            // requested afterwards has no effect.
            cancellationToken.ThrowIfCancellationRequested();
            // A network without a password counts as open. Signal becomes 1 + percent/25, capped
            // at 4: 10% gives 1, 60% gives 3, 75% and 100% give 4, and 0% or less gives NONE.
            _scannedWifiNetworks = device.NearbyNetworks.Select(n => new WifiScanData
            {
                SSID = n.Ssid,
                SecurityType = n.Password == null ? SecurityType.NO_SECURITY : SecurityType.WPA2,
                RsiBand = n.Band5GHz ? RsiBandType.BAND_5GHz : RsiBandType.BAND_24GHz,
                SignalStrength = n.SignalPercent <= 0 ? WifiSignalStrengthType.NONE : (WifiSignalStrengthType)Math.Min(4, 1 + n.SignalPercent / 25),
            }).ToList();
            onDeviceUpdated?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>Sends the settings over USB; the device joins the network, then its data must reach this computer's sensor hub port.</summary>
        public Task<WifiConnectResult> ConnectToWifiNetwork(NetworkConfiguration configuration, Action onConnectedToDevice, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Requires a USB link on a device that is not the phone app. The exception is thrown
            // at the call, before any task exists.
            if (!CanConfigureNetwork)
                throw new InvalidOperationException("Wi-Fi settings are sent to the device over USB");
            var result = new WifiConnectResult { AppliedConfig = configuration };
            // Any security type other than NO_SECURITY counts as secured, and any DHCP mode other
            // than MANUAL turns DHCP on. A missing DeviceIp is passed as null.
            result.ConnectedToNetwork = device.SetWifi(configuration.SSID, configuration.Password, configuration.SecurityType != SecurityType.NO_SECURITY,
                configuration.DhcpMode != DhcpMode.MANUAL, configuration.DeviceIp?.ToString());
            // When the device refuses the settings, ConnectedToNetwork is false and the stored
            // configuration stays as it was.
            if (!result.ConnectedToNetwork)
                return Task.FromResult(result);
            // Stored before the callback and the reach check, so NetworkConfiguration already
            // reports the new settings even if the computer cannot be reached.
            _appliedNetworkConfiguration = configuration;
            onConnectedToDevice?.Invoke();
            result.ConnectedToComputer = ReachesThisComputer(configuration);
            return Task.FromResult(result);
        }

        /// <summary>Finds the network by scanning, joins it with the password and points the device at this computer.</summary>
        public async Task<WifiConnectResult> AutoConnectToWifiNetwork(AutoWifiConnectInput input, Action<AutoWifiConnectStatus> onStatusChanged, CancellationToken cancellationToken)
        {
            // Reports Scanning, then Connecting, then Contacting only if the network was joined,
            // then one final step: Invalid_Wifi_Settings, Connected_to_computer or
            // Failed_to_contact_computer.
            onStatusChanged?.Invoke(new AutoWifiConnectStatus(DeviceWifiConnectionStatus.Scanning_for_nearby_networks));
            await ScanForWifiNetworks(cancellationToken);
            // The SSID must match a scanned one exactly, using an ordinal, case-sensitive
            // comparison.
            if (!_scannedWifiNetworks.Any(n => n.SSID == input.Ssid))
            {
                onStatusChanged?.Invoke(new AutoWifiConnectStatus(DeviceWifiConnectionStatus.Invalid_Wifi_Settings, $"Network {input.Ssid} not found"));
                // Returns default(WifiConnectResult) without trying to connect.
                return default;
            }
            // If several scanned networks share the SSID, the first one is used.
            WifiScanData network = _scannedWifiNetworks.First(n => n.SSID == input.Ssid);
            // Security and band come from the scan, the password and port from the input. DHCP is
            // automatic and the receiver is the loopback address, so a port other than the sensor
            // hub's ends in Failed_to_contact_computer.
            var configuration = new NetworkConfiguration
            {
                SSID = network.SSID,
                Password = input.Password,
                SecurityType = network.SecurityType,
                RsiBand = network.RsiBand,
                DhcpMode = DhcpMode.AUTO,
                ReceiverPort = input.ReceiverPort,
                ReceiverIp = IPAddress.Loopback,
                DeviceIp = IPAddress.Any,
                GatewayIp = IPAddress.Any,
            };
            onStatusChanged?.Invoke(new AutoWifiConnectStatus(DeviceWifiConnectionStatus.Connecting_to_network));
            // Without a USB link ConnectToWifiNetwork throws, and this task faults after
            // Connecting has already been reported.
            WifiConnectResult result = await ConnectToWifiNetwork(configuration,
                () => onStatusChanged?.Invoke(new AutoWifiConnectStatus(DeviceWifiConnectionStatus.Contacting_computer)), cancellationToken);
            onStatusChanged?.Invoke(new AutoWifiConnectStatus(!result.ConnectedToNetwork ? DeviceWifiConnectionStatus.Invalid_Wifi_Settings
                : result.ConnectedToComputer ? DeviceWifiConnectionStatus.Connected_to_computer : DeviceWifiConnectionStatus.Failed_to_contact_computer));
            return result;
        }

        /// <summary>Flashes the newest firmware of the firmware folder over USB; a reinstall flashes it even when current.</summary>
        public async Task<UpdateFirmwareResult> UpdateFirmware(bool forceReinstall, Action onHubUpdateRequested, Action onSensorUpdateRequested, CancellationToken cancellationToken)
        {
            // Throws at once for any reason CannotUpgradeFirmwareReason gives, including a command
            // already running.
            if (!CanUpgradeFirmware)
                throw new InvalidOperationException(CannotUpgradeFirmwareReason);
            // A hub firmware file is required even when only the sensors would be flashed.
            if (_usbManager == null || LatestFirmware("_hub") == null)
                throw new FileNotFoundException($"No firmware for {device.Kind} in {_usbManager?.firmwareFolder}");
            // Sensors in their bootloader force both parts to be flashed, and the sensor part is
            // skipped on devices without sensors. For example, with a current hub, older sensors
            // and no force, only SensorFirmwareUpdated is true.
            var result = new UpdateFirmwareResult
            {
                HubFirmwareUpdated = forceReinstall || HasNewHubFirmware || IsInBootloaderMode,
                SensorFirmwareUpdated = HasSensors && (forceReinstall || HasNewSensorFirmware || IsInBootloaderMode),
            };
            // With nothing to flash, returns without setting the busy status or calling the
            // callbacks.
            if (!result.HubFirmwareUpdated && !result.SensorFirmwareUpdated)
                return result;
            SetCommandStatus("Updating firmware");
            try
            {
                // The callbacks run before the flash, hub first, then sensors.
                if (result.HubFirmwareUpdated)
                    onHubUpdateRequested?.Invoke();
                if (result.SensorFirmwareUpdated)
                    onSensorUpdateRequested?.Invoke();
                // Hands the task back to the caller with the busy status already set; the rest
                // runs as a continuation.
                await Task.Yield();
                // A cancellation that arrives after the callbacks have run still stops before
                // anything is flashed.
                cancellationToken.ThrowIfCancellationRequested();
                // A single USBManager call flashes the device. A false return becomes an
                // exception, so the result flags are returned only on success.
                if (!_usbManager.UpdateFirmware(device))
                    throw new InvalidOperationException($"{DisplayName} did not take the firmware");
                return result;
            }
            finally
            {
                // Clears the busy status on success, failure or cancellation, raising
                // onDeviceUpdated in every case.
                SetCommandStatus(null);
            }
        }

        public Task SetSensorsToBoot()
        {
            // The error message depends on whether the device has sensors. It is thrown at the
            // call, not through the task.
            if (!device.SetSensorsToBoot())
                throw new InvalidOperationException(HasSensors ? "Connect the device via USB to set its sensors to boot" : $"{DeviceName} has no sensors");
            return Task.CompletedTask;
        }

        /// <summary>Writes the device's log to the USB log folder and returns the file.</summary>
        public async Task<string> GenerateLogFile(CancellationToken cancellationToken)
        {
            // Needs both a USB link and a USB manager, and is checked before the busy status is
            // set.
            if (!IsUSBConnected || _usbManager == null)
                throw new InvalidOperationException("Device log files are read over USB");
            SetCommandStatus("Generating log file");
            try
            {
                Directory.CreateDirectory(_usbManager.usbLogPath);
                // The file name is the device id plus the local time to the second. Two calls
                // within the same second write the same path, and the later one overwrites the
                // earlier file.
                string path = Path.Combine(_usbManager.usbLogPath, $"{DeviceID}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
                await File.WriteAllTextAsync(path, LogInfo + Environment.NewLine, cancellationToken);
                return path;
            }
            finally
            {
                SetCommandStatus(null);
            }
        }

        /// <summary>Tells the device view of another connection (USB or Wi-Fi) added or removed while it stays known.</summary>
        public void RaiseDeviceTypeChanged(ConnectionType connectionType, bool added)
        {
            (added ? onDeviceTypeAdded : onDeviceTypeRemoved)?.Invoke(this, connectionType);
            // An added link also counts as initialised, so onDeviceInitialized follows
            // onDeviceTypeAdded. A removal raises only onDeviceTypeRemoved.
            if (added)
                onDeviceInitialized?.Invoke(this, connectionType);
        }

        /// <summary>
        /// Builds the key from the device kind and the part; for example, Suit with "_hub" gives
        /// "Suit_hub". Returns null without a USB manager or a matching file.
        /// </summary>
        private FirmwareVersion? LatestFirmware(string part) =>
            _usbManager == null ? null : FirmwareFile.Latest(_usbManager.firmwareFolder, device.Kind + part)?.version;

        /// <summary>The device's data reaches this computer when it is sent to one of its own addresses, on the port the sensor hub listens on.</summary>
        private static bool ReachesThisComputer(NetworkConfiguration configuration) =>
            configuration.ReceiverIp != null && configuration.ReceiverPort == DeviceService.Instance.SensorHubPort
            && (IPAddress.IsLoopback(configuration.ReceiverIp) || NetworkHelper.GetAllLocalIPv4().Contains(configuration.ReceiverIp));

        /// <summary>
        /// Raising onDeviceUpdated both when the status is set and when it is cleared lets views
        /// reread Status, StatusMessage and CanUpgradeFirmware.
        /// </summary>
        private void SetCommandStatus(string message)
        {
            _commandStatusMessage = message;
            onDeviceUpdated?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => LogInfo;
    }
}
