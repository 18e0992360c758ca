/*
 * Lets the user configure and apply a device's Wi-Fi settings: network, password, security type,
 * band, receiver IP and port, and DHCP mode. Dropdowns and setter methods edit the panel's single
 * _networkConfiguration, and each edit goes through ValidateValuesAndRaise, which rebuilds error
 * messages, text colours and the connection status, then notifies the view. Connecting takes one
 * of two paths. With the auto-connect feature flag on and advanced settings off, only SSID,
 * password and the settings port are sent and the device reports its own progress. Otherwise the
 * whole configuration is applied under a timeout. Long operations clear
 * AreWifiConnectionSettingsInteractable while they run and restore it in finally blocks.
 */
using DeviceLibrary;
using DeviceLibrary.Models;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Connection;
using Entities.Extensions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using Studio2.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jalvorix.Configuration;
using UnityEngine;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.JalvorixDevices;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    /// <summary>
    /// Panel that holds the edited network configuration for the selected device; its public
    /// properties are what the view binds to.
    /// </summary>
    public class DeviceManagerWifiPanel : DeviceManagerBasePanel
    {
        [SerializeField] private DeviceWifiConnectionStatusPanel _connectionStatus;
        [SerializeField] private GenericDropdownField _wifiNetworkDropdown;
        [SerializeField] private GenericDropdownField _receiverIpDropdown;
        [SerializeField] private GenericDropdownField _securityTypeDropdown;
        [SerializeField] private GenericDropdownField _frequencyBandDropdown;

        /// <summary>
        /// Timeouts in milliseconds: 30,000 for a scan and for applying settings, and 300,000 (five
        /// minutes) for auto-connect.
        /// </summary>
        private const int SCAN_NETWORKS_TIMEOUT = 30 * 1000;
        private const int APPLY_SETTINGS_TIMEOUT = 30 * 1000;
        private const int AUTO_CONNECT_TIMEOUT = 5 * 60 * 1000;

        /// <summary>
        /// Without a device, or with one that cannot configure its network, the panel reports no
        /// valid device.
        /// </summary>
        public override bool HasValidDevice => SelectedDevice?.CanConfigureNetwork ?? false;

        /// <summary>
        /// Local IPv4 addresses fill the receiver IP dropdown and decide the receiver IP colour.
        /// They are read when the panel is created and read again in SetSelectedDevice.
        /// </summary>
        private IEnumerable<IPAddress> _localIPAddresses = NetworkHelper.GetAllLocalIPv4();

        /// <summary>
        /// Feature flag read once when the panel is created; it defaults to false when the setting
        /// is missing.
        /// </summary>
        private readonly bool _autoConnectEnabled = SettingsManager.Current.GetValue("FeatureFlags.DeviceWifiAutoConnect", defaultValue: false);

        public bool AreWifiConnectionSettingsInteractable { get; private set; } = true;

        private NetworkConfiguration _networkConfiguration;
        private readonly EventList<GenericDropdownOption> _wifiBandTypes = UiUtilities.GetDropdownOptions<RsiBandType>();
        /// <summary>
        /// Every security type except NO_SECURITY needs a password; this drives both the password
        /// error and ShowPasswordField.
        /// </summary>
        private bool _isPasswordRequired => _networkConfiguration.SecurityType != SecurityType.NO_SECURITY;

        /// <summary>
        /// Set after the first scan attempt, even a failed one, so opening the network dropdown
        /// later does not scan again on its own.
        /// </summary>
        private bool _hasScannedWifiNetworks;
        private bool _isReceiverPortValid => NetworkHelper.IsPortInValidRange(_networkConfiguration.ReceiverPort);
        /// <summary>
        /// Receiver port saved in the studio settings. It is the default for the port field and the
        /// port sent by auto-connect.
        /// </summary>
        private int _studioSettingsReceiverPort => StudioRuntimeUnity.playerPrefs.studioSettingsOptions.sensorHubListenPort.Value;
        /// <summary>
        /// Auto-connect is used only when the flag is on and the user has not switched to advanced
        /// settings.
        /// </summary>
        private bool _useAutoConnect => this._autoConnectEnabled && !UseAdvancedSettings;

        #region Scenes

        /// <summary>
        /// Subscribes to open and select events on all four dropdowns. With the auto-connect flag
        /// off, it starts in advanced settings mode, so the manual apply path is always used.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _wifiNetworkDropdown.onDropdownOpenRequest += WifiNetworkDropdown_onDropdownOpenRequest;
            _wifiNetworkDropdown.onDropdownOptionSelected += WifiNetworkDropdown_onDropdownOptionSelected;

            _receiverIpDropdown.onDropdownOpenRequest += ReceiverIpDropdown_onDropdownOpenRequest;
            _receiverIpDropdown.onDropdownOptionSelected += ReceiverIpDropdown_onDropdownOptionSelected;

            _securityTypeDropdown.onDropdownOpenRequest += SecurityTypeDropdown_onDropdownOpenRequest;
            _securityTypeDropdown.onDropdownOptionSelected += SecurityTypeDropdown_onDropdownOptionSelected;

            _frequencyBandDropdown.onDropdownOpenRequest += FrequencyBandDropdown_onDropdownOpenRequest;
            _frequencyBandDropdown.onDropdownOptionSelected += FrequencyBandDropdown_onDropdownOptionSelected;

            UseAdvancedSettings = !_autoConnectEnabled;
        }

        /// <summary>
        /// Removes the same eight handlers that Awake added.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _wifiNetworkDropdown.onDropdownOpenRequest -= WifiNetworkDropdown_onDropdownOpenRequest;
            _wifiNetworkDropdown.onDropdownOptionSelected -= WifiNetworkDropdown_onDropdownOptionSelected;

            _receiverIpDropdown.onDropdownOpenRequest -= ReceiverIpDropdown_onDropdownOpenRequest;
            _receiverIpDropdown.onDropdownOptionSelected -= ReceiverIpDropdown_onDropdownOptionSelected;

            _securityTypeDropdown.onDropdownOpenRequest -= SecurityTypeDropdown_onDropdownOpenRequest;
            _securityTypeDropdown.onDropdownOptionSelected -= SecurityTypeDropdown_onDropdownOptionSelected;

            _frequencyBandDropdown.onDropdownOpenRequest -= FrequencyBandDropdown_onDropdownOpenRequest;
            _frequencyBandDropdown.onDropdownOptionSelected -= FrequencyBandDropdown_onDropdownOptionSelected;
        }

        #endregion

        #region Dropdown Events

        /// <summary>
        /// The first time the dropdown opens with an empty scan list, it runs a scan before
        /// building the options. The settings are non-interactable for that time. Errors are not
        /// caught here, so they pass to the async void caller.
        /// </summary>
        private async void WifiNetworkDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            try
            {
                AreWifiConnectionSettingsInteractable = false;

                if (!_hasScannedWifiNetworks)
                {
                    // Comparing a null-propagated count with 0 is false when the device or its
                    // list is null, so a scan starts only for a list that exists and is empty.
                    if (SelectedDevice?.ScannedWifiNetworks?.Count == 0)
                    {
                        await ScanWifiNetworksAsync();
                    }
                }

                // Each option shows the network's display name, stores its SSID as the object id,
                // and uses the signal strength as an index into the icon list.
                var options = new EventList<GenericDropdownOption>(SelectedDevice?.ScannedWifiNetworks
                    .Select(x => new GenericDropdownOption(
                        x.GetDisplayName(),
                        x.SSID,
                        icon: StudioIconManager.Config.deviceIcons.signalStrengthIcons[x.SignalStrength]
                    ))
                );

                _wifiNetworkDropdown.InitializeDropdown(options, SelectedWifiNetwork, "No Wi-Fi networks found");
            }
            finally
            {
                AreWifiConnectionSettingsInteractable = true;
            }
        }

        /// <summary>
        /// Picking the network the device is already configured for reloads the device's full
        /// stored configuration. Any other network takes only its SSID, security and band from the
        /// scan and clears the password.
        /// </summary>
        private void WifiNetworkDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption networkName)
        {
            var networkInfo = SelectedDevice.ScannedWifiNetworks.FirstOrDefault(x => x.SSID == networkName.ObjectId);
            if (networkInfo.SSID == this.SelectedDevice?.NetworkConfiguration.ssid)
            {
                PopulateFields(this.SelectedDevice);
            }
            else
            {
                PopulateFields(networkInfo);
            }
        }

        /// <summary>
        /// Options are the local IPv4 addresses as text; the chosen one is parsed back in
        /// SetReceiverIp.
        /// </summary>
        private void ReceiverIpDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(_localIPAddresses.Select(x => new GenericDropdownOption(x.ToString())));
            _receiverIpDropdown.InitializeDropdown(options, SelectedReceiverIP, "");
        }

        private void ReceiverIpDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption selectedIp)
        {
            SetReceiverIp(selectedIp.Name);
        }

        private void FrequencyBandDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            _frequencyBandDropdown.InitializeDropdown(_wifiBandTypes, SelectedFrequencyBand, "");
        }

        private void FrequencyBandDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption frequencyBand)
        {
            SetFrequencyBand(frequencyBand.Name);
        }

        /// <summary>
        /// Options are the descriptions of the security types the device supports. SetSecurityType
        /// maps the chosen description back to the enum.
        /// </summary>
        private void SecurityTypeDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var deviceSecurityTypes = SelectedDevice.GetSupportedSecurityTypes();
            var options = new EventList<GenericDropdownOption>(deviceSecurityTypes.Select(x => new GenericDropdownOption(x.GetDescription())));
            _securityTypeDropdown.InitializeDropdown(options, SelectedSecurityType, "");
        }

        private void SecurityTypeDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption securityType)
        {
            SetSecurityType(securityType.Name);
        }

        #endregion

        /// <summary>
        /// For devices that can configure their network, refreshes the local address list in case
        /// adapters changed since the panel was created.
        /// </summary>
        public override void SetSelectedDevice(IJalvorixDevice device)
        {
            base.SetSelectedDevice(device);

            if (!SelectedDevice.CanConfigureNetwork)
            {
                return; // The rest of the WifiPanel will not initialize with a device that cannot be configured
            }

            this._localIPAddresses = NetworkHelper.GetAllLocalIPv4();
        }


        /// <summary>
        /// Hands the device to the status panel first, then loads its stored configuration and runs
        /// validation.
        /// </summary>
        public override void OnDeviceInitialized()
        {
            base.OnDeviceInitialized(); // Resets loading indicator

            this._connectionStatus.SetSelectedDevice(SelectedDevice.InputDevice, IsWifiDevice);

            PopulateFields(SelectedDevice);
        }

        /// <summary>
        /// Clears the configuration before resetting the port, because the port reset writes into
        /// the configuration and validates. The error messages are cleared last, so none set by
        /// that validation remain.
        /// </summary>
        public override void ResetPanel()
        {
            base.ResetPanel(); // Resets loading indicator

            this.UseManualNetworkNameInput = false;
            this._networkConfiguration = default;

            this._connectionStatus.ResetValues();
            this.ResetReceiverPortToSettingsValue();

            this.ManualNetworkNameErrorMessage = null;
            this.PasswordErrorMessage = null;
            this.ReceiverIPErrorMessage = null;
            this.ReceiverPortErrorMessage = null;
            this.DeviceIPErrorMessage = null;
            this.GatewayIPErrorMessage = null;
        }

        /// <summary>
        /// Only SSID, security type and band come from the scan; the password is cleared because it
        /// belonged to the previous network. IP, port and DHCP values stay as they were.
        /// </summary>
        private void PopulateFields(WifiScanData wifiData)
        {
            this._networkConfiguration.SSID = wifiData.SSID;
            this._networkConfiguration.Password = null;
            this._networkConfiguration.SecurityType = wifiData.SecurityType;
            this._networkConfiguration.RsiBand = wifiData.RsiBand;

            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Replaces the whole edited configuration with the device's current one, so any unsaved
        /// edits are lost.
        /// </summary>
        private void PopulateFields(IJalvorixDevice device)
        {
            this._networkConfiguration = device.NetworkConfiguration;

            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Runs after every edit. Name, password and port errors are recomputed each time. The
        /// receiver, device and gateway IP errors are only set here, when a value is blank;
        /// TryGetIPAddress and ResetPanel clear them. The method ends by updating colours and
        /// status and raising the change event.
        /// </summary>
        private void ValidateValuesAndRaise()
        {
            // Manual Network Name Input
            if (UseManualNetworkNameInput && string.IsNullOrWhiteSpace(_networkConfiguration.SSID))
            {
                ManualNetworkNameErrorMessage = "Network name (SSID) is required";
            }
            else
            {
                ManualNetworkNameErrorMessage = null;
            }

            // Password
            if (_isPasswordRequired && string.IsNullOrWhiteSpace(_networkConfiguration.Password))
            {
                // Example: WPA-style security with an empty password gives this message, with the
                // type's description filled in.
                PasswordErrorMessage = $"Password is required for network security type {this._networkConfiguration.SecurityType.GetDescription()}";
            }
            else
            {
                PasswordErrorMessage = null;
            }

            // Receiver Port
            if (string.IsNullOrWhiteSpace(_networkConfiguration.ReceiverPort.ToString()))
            {
                ReceiverPortErrorMessage = "Receiver port is required";
            }
            else if (!_isReceiverPortValid)
            {
                // SetReceiverPort turns unparsable text into 0, and the range check here decides
                // whether that port is accepted.
                ReceiverPortErrorMessage = "Not a valid port number";
            }
            else
            {
                ReceiverPortErrorMessage = null;
            }

            if (string.IsNullOrWhiteSpace(_networkConfiguration.ReceiverIp.ToString()))
            {
                ReceiverIPErrorMessage = "Receiver IP is required";
            }

            if (string.IsNullOrWhiteSpace(_networkConfiguration.DeviceIp.ToString()))
            {
                DeviceIPErrorMessage = "Device IP is required";
            }

            if (string.IsNullOrWhiteSpace(_networkConfiguration.GatewayIp.ToString()))
            {
                GatewayIPErrorMessage = "Gateway IP is required";
            }

            UpdateReceiverIPStatusColor();
            UpdateReceiverPortStatusColor();

            UpdateWifiConnectionStatus();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Returns the first blocking reason, in priority order, and its message doubles as the
        /// connect button tooltip. Null or blank means the button is enabled. With auto-connect the
        /// IP checks are skipped because that path sends no receiver, device or gateway IP.
        /// </summary>
        private string GetCannotConnectToWifiError()
        {
            if (IsAssigningNewDeviceIp) return "Please wait until a new Device IP has been assigned";
            if (IsPerformingUSBCommand) return "Please wait until the current operation has completed";
            if (UseManualNetworkNameInput && HasManualNetworkNameError) return ManualNetworkNameErrorMessage;
            if (HasPasswordError) return PasswordErrorMessage;
            if (HasReceiverPortError) return ReceiverPortErrorMessage;

            if (this._useAutoConnect)
            {
                return null; // Ok
            }

            if (HasReceiverIPError) return ReceiverIPErrorMessage;
            if (HasDeviceIPError) return DeviceIPErrorMessage;
            if (HasGatewayIPError) return GatewayIPErrorMessage;
            return default; // Request is valid
        }

        /// <summary>
        /// Progress reports from the device during auto-connect are always forced through, even
        /// while a USB command is running.
        /// </summary>
        private void UpdateWifiConnectionStatus(AutoWifiConnectStatus status)
        {
            UpdateWifiConnectionStatus(status.Status, status.CustomStatusText, forceUpdate: true);
        }

        /// <summary>
        /// Unforced updates are dropped while a USB command runs so they don't overwrite its
        /// progress. With no explicit status, the status comes from whether the device is currently
        /// on Wi-Fi.
        /// </summary>
        private void UpdateWifiConnectionStatus(
            DeviceWifiConnectionStatus? connectionStatus = null,
            string customStatusText = null,
            bool forceUpdate = false
        )
        {
            if (IsPerformingUSBCommand && !forceUpdate) return;

            var computedStatus = connectionStatus ?? (IsWifiDevice ? DeviceWifiConnectionStatus.IS_CONNECTED : DeviceWifiConnectionStatus.NOT_CONNECTED);
            this._connectionStatus.SetStatus(computedStatus, customStatusText, forceUpdate);
        }

        #region Status Text Colors

        /// <summary>
        /// The first flag is whether a receiver IP is set. The second is whether it matches one of
        /// this computer's local IPv4 addresses.
        /// </summary>
        private void UpdateReceiverIPStatusColor()
        {
            ReceiverIpTextColor = UiUtilities.GetValidatableTextColor(
                !string.IsNullOrWhiteSpace(_networkConfiguration.ReceiverIp.ToString()),
                this._localIPAddresses.Any(x => x.Equals(_networkConfiguration.ReceiverIp))
            );

            RaiseOnValueChanged();
        }

        /// <summary>
        /// The first flag is whether the port is in range. The second is whether it equals the port
        /// saved in the studio settings.
        /// </summary>
        private void UpdateReceiverPortStatusColor()
        {
            ReceiverPortTextColor = UiUtilities.GetValidatableTextColor(
                _isReceiverPortValid,
                _studioSettingsReceiverPort == _networkConfiguration.ReceiverPort
            );

            RaiseOnValueChanged();
        }

        #endregion


        public string SelectedWifiNetwork => _networkConfiguration.SSID;
        public string SelectedWifiPassword => _networkConfiguration.Password;
        public string SelectedReceiverIP => _networkConfiguration.ReceiverIp.ToString();
        public string SelectedInfoReceiverIP => $"Selected receiver IP: {SelectedReceiverIP}";
        public string SelectedReceiverPort => _networkConfiguration.ReceiverPort.ToString();
        public string SelectedFrequencyBand => _networkConfiguration.RsiBand.GetDescription();
        public string SelectedSecurityType => _networkConfiguration.SecurityType.GetDescription();
        public string SelectedDhcpMode => _networkConfiguration.DhcpMode.GetDescription();
        public string SelectedDeviceIP => _networkConfiguration.DeviceIp.ToString();
        public string SelectedGatewayIP => _networkConfiguration.GatewayIp.ToString();

        public string ManualNetworkNameErrorMessage { get; private set; }
        public string PasswordErrorMessage { get; private set; }
        public string ReceiverIPErrorMessage { get; private set; }
        public string ReceiverPortErrorMessage { get; private set; }
        public string DeviceIPErrorMessage { get; private set; }
        public string GatewayIPErrorMessage { get; private set; }

        public string ConnectButtonTooltipText => GetCannotConnectToWifiError();

        public bool UseManualNetworkNameInput { get; private set; }
        public bool IsAssigningNewDeviceIp { get; private set; }
        public bool UseAdvancedSettings { get; private set; }
        /// <summary>
        /// The connect button is enabled exactly when GetCannotConnectToWifiError returns no
        /// message.
        /// </summary>
        public bool IsConnectButtonInteractable => string.IsNullOrWhiteSpace(ConnectButtonTooltipText);
        /// <summary>
        /// True only for that input device type on the 2.4 GHz band.
        /// </summary>
        public bool ShowSmartgloves24GhzWarning => _networkConfiguration.RsiBand == RsiBandType.BAND_24GHz
                                                               && SelectedDevice?.InputDeviceGeneric == InputDevices.SmartGloves;
        public bool ShowPasswordField => _isPasswordRequired;
        public bool IsAutoDHCPMode => _networkConfiguration.DhcpMode == DhcpMode.AUTO;
        /// <summary>
        /// The reset button appears once the port differs from the settings value.
        /// </summary>
        public bool ShowReceiverPortResetButton => _networkConfiguration.ReceiverPort != _studioSettingsReceiverPort;
        public bool HasManualNetworkNameError => !string.IsNullOrWhiteSpace(ManualNetworkNameErrorMessage);
        public bool HasPasswordError => !string.IsNullOrWhiteSpace(PasswordErrorMessage);
        public bool HasReceiverIPError => !string.IsNullOrWhiteSpace(ReceiverIPErrorMessage);
        public bool HasReceiverPortError => !string.IsNullOrWhiteSpace(ReceiverPortErrorMessage);
        public bool HasDeviceIPError => !string.IsNullOrWhiteSpace(DeviceIPErrorMessage);
        public bool HasGatewayIPError => !string.IsNullOrWhiteSpace(GatewayIPErrorMessage);
        public float WifiSettingsPanelAlpha => UiUtilities.GetInteractableAlpha(AreWifiConnectionSettingsInteractable);
        public Color ReceiverIpTextColor { get; private set; }
        public Color ReceiverPortTextColor { get; private set; }

        #region Button Events

        public void ToggleUseAdvancedSettings()
        {
            SetUseAdvancedSettings(!this.UseAdvancedSettings);
        }

        /// <summary>
        /// Validation runs again because the SSID-required error applies only while manual name
        /// input is on.
        /// </summary>
        public void ToggleAllowManualNetworkNameInput()
        {
            UseManualNetworkNameInput = !UseManualNetworkNameInput;
            ValidateValuesAndRaise();
        }

        #endregion

        public void SetWifiNetworkName(string networkName)
        {
            _networkConfiguration.SSID = networkName;
            ValidateValuesAndRaise();
        }

        public void SetWifiPassword(string password)
        {
            _networkConfiguration.Password = password;
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// After parsing, it realigns the gateway and device IP to the new receiver subnet. That
        /// step is async void and not awaited, so the validation below can run before a new device
        /// IP arrives; that step validates again when it finishes.
        /// </summary>
        public void SetReceiverIp(string receiverIP)
        {
            _networkConfiguration.ReceiverIp = TryGetIPAddress(receiverIP, _networkConfiguration.ReceiverIp, errorMsg => ReceiverIPErrorMessage = errorMsg);
            UpdateToReceiverIPSubnet();
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Text that isn't an integer is stored as port 0 instead of keeping the old value, so the
        /// field shows an error and does not silently revert.
        /// </summary>
        public void SetReceiverPort(string port)
        {
            SetReceiverPort(int.TryParse(port, out int num) ? num : 0);
        }

        public void ResetReceiverPortToSettingsValue()
        {
            SetReceiverPort(_studioSettingsReceiverPort);
        }

        public void SetDeviceIp(string deviceIp)
        {
            _networkConfiguration.DeviceIp = TryGetIPAddress(deviceIp, _networkConfiguration.DeviceIp, errorMsg => DeviceIPErrorMessage = errorMsg);
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Blank text, or text equal to the current address, keeps the current value and clears the
        /// error. Parsable text replaces the value. Anything else keeps the old value and sets the
        /// error. For example, "abc" gives "abc is not a valid IP address".
        /// </summary>
        private IPAddress TryGetIPAddress(string newValue, IPAddress existingValue, Action<string> setErrorMessage)
        {
            var isUnexpectedValue = string.IsNullOrWhiteSpace(newValue) || newValue == (existingValue?.ToString());
            if (isUnexpectedValue)
            {
                setErrorMessage(null);
                return existingValue;
            }

            if (IPAddress.TryParse(newValue, out IPAddress ipValue))
            {
                setErrorMessage(null);
                return ipValue;
            }

            setErrorMessage($"{newValue} is not a valid IP address");
            return existingValue;
        }

        public void SetGatewayIp(string gatewayIp)
        {
            _networkConfiguration.GatewayIp = TryGetIPAddress(gatewayIp, _networkConfiguration.GatewayIp, errorMsg => GatewayIPErrorMessage = errorMsg);
            ValidateValuesAndRaise();
        }

        public void SetDHCPToAuto()
        {
            SetDHCPMode(DhcpMode.AUTO);
        }

        public void SetDHCPToManual()
        {
            SetDHCPMode(DhcpMode.MANUAL);
        }

        /// <summary>
        /// Button-triggered scan. Error-coded failures are shown as they are; anything else is
        /// shown under the scan-failed code.
        /// </summary>
        public async void ScanWifiNetworks()
        {
            try
            {
                AreWifiConnectionSettingsInteractable = false;
                await ScanWifiNetworksAsync();
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED, exception, transform);
            }
            finally
            {
                AreWifiConnectionSettingsInteractable = true;
            }
        }

        /// <summary>
        /// Picks auto-connect or manual apply from the current mode. Both tasks wrap their failures
        /// as ErrorCodeException, so the generic catch here only chooses a code for anything that
        /// gets past them.
        /// </summary>
        public async void ConnectToWifiNetwork()
        {
            AreWifiConnectionSettingsInteractable = false;

            try
            {
                if (this._useAutoConnect)
                {
                    await AttemptAutomaticWifiConnectAsync();
                }
                else
                {
                    await ApplyWifiSettingsAsync();
                }
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception exception)
            {
                var errorCode = this._useAutoConnect ? ErrorCode.DEVICE_WIFI_AUTOMATIC_CONNECT_FAILED : ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED;
                ErrorPopupPanel.ShowMessage(errorCode, exception, transform);
            }
            finally
            {
                AreWifiConnectionSettingsInteractable = true;
            }
        }

        /// <summary>
        /// Raises the change event straight away because this flag blocks the connect button
        /// through GetCannotConnectToWifiError.
        /// </summary>
        private void SetIsAssigningNewDeviceIp(bool isAssigning)
        {
            IsAssigningNewDeviceIp = isAssigning;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Switching modes changes which checks block connecting, so validation runs again.
        /// </summary>
        public void SetUseAdvancedSettings(bool useAdvancedSettings)
        {
            UseAdvancedSettings = useAdvancedSettings;
            ValidateValuesAndRaise();
        }

        private void SetReceiverPort(int port)
        {
            _networkConfiguration.ReceiverPort = port;
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// The string is a description from the security dropdown; text that matches no description
        /// throws instead of leaving the old type silently.
        /// </summary>
        private void SetSecurityType(string securityTypeString)
        {
            if (!EnumExtensions.TryGetEnumFromDescription(securityTypeString, out SecurityType securityType))
            {
                throw new InvalidCastException($"Could not cast {nameof(securityTypeString)} as {typeof(SecurityType)}");
            }
            _networkConfiguration.SecurityType = securityType;
            ValidateValuesAndRaise();
        }

        private void SetFrequencyBand(string frequencyBandString)
        {
            if (!EnumExtensions.TryGetEnumFromDescription(frequencyBandString, out RsiBandType frequencyBand))
            {
                throw new InvalidCastException($"Could not cast {nameof(frequencyBandString)} as {typeof(RsiBandType)}");
            }
            _networkConfiguration.RsiBand = frequencyBand;
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Switching to MANUAL may also change the gateway and device IP to match the receiver
        /// subnet.
        /// </summary>
        private void SetDHCPMode(DhcpMode dhcpMode)
        {
            _networkConfiguration.DhcpMode = dhcpMode;
            UpdateToReceiverIPSubnet();
            ValidateValuesAndRaise();
        }

        private async void UpdateToReceiverIPSubnet()
        {
            if (this._networkConfiguration.DhcpMode != DhcpMode.MANUAL) return;

            if (!NetworkHelper.SameSubnetAs(this._networkConfiguration.ReceiverIp, this._networkConfiguration.GatewayIp))
            {
                this._networkConfiguration.GatewayIp = NetworkHelper.GetDefaultGatewayIPAddress(this._networkConfiguration.ReceiverIp);
                ValidateValuesAndRaise();
            }

            if (!NetworkHelper.SameSubnetAs(this._networkConfiguration.ReceiverIp, this._networkConfiguration.DeviceIp))
            {
                try
                {
                    // While the search runs, IsAssigningNewDeviceIp blocks the connect button with
                    // a wait message.
                    SetIsAssigningNewDeviceIp(true);

                    var assignedDeviceIp = await NetworkHelper.GetRandomAvailableIPAddressOnSubnet(
                        currentIP: this._networkConfiguration.ReceiverIp,
                        attempts: 10,
                        delayMs: 1000,
                        hostMin: 101,
                        hostMax: 255
                    );

                    this._networkConfiguration.DeviceIp = assignedDeviceIp;
                }
                catch (Exception ex)
                {
                    // If the search fails, a fallback host on the receiver's subnet is used so the
                    // device IP still matches the subnet, and the error is shown.
                    this._networkConfiguration.DeviceIp = NetworkHelper.GetFallbackHostValueOnSubnet(this._networkConfiguration.ReceiverIp);
                    ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_AUTO_ASSIGN_DEVICE_IP_FAILED, ex);
                }
                finally
                {
                    // Clears the flag and validates in finally, so the connect button is released
                    // on both success and failure.
                    SetIsAssigningNewDeviceIp(false);
                    ValidateValuesAndRaise();
                }
            }
        }

        #region Async Tasks

        /// <summary>
        /// Scans with a 30-second token and then asks the network dropdown to open with the
        /// results. Any failure, including the timeout, is wrapped in the scan-failed error code.
        /// </summary>
        private async Task ScanWifiNetworksAsync()
        {
            try
            {
                UpdateWifiConnectionStatus(DeviceWifiConnectionStatus.SCANNING_FOR_NETWORKS);

                using var source = new CancellationTokenSource(SCAN_NETWORKS_TIMEOUT);
                await SelectedDevice.ScanForWifiNetworks(source.Token);
                this._wifiNetworkDropdown.RequestOpenDropdown();
            }
            catch (Exception ex)
            {
                throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED, ex);
            }
            finally
            {
                // Marked as scanned and status recomputed even on failure, so the scanning status
                // does not stay on screen.
                this._hasScannedWifiNetworks = true;
                UpdateWifiConnectionStatus();
            }
        }

        /// <summary>
        /// Sends the full edited configuration with a 30-second token. The metric counts as
        /// succeeded once the device is reached, even if joining the network later fails.
        /// </summary>
        private async Task ApplyWifiSettingsAsync()
        {
            var metricApplyWiFiSettings = LiveProductionMetricFactory.InitiateNewApplyWiFiSettingsMetric(false);

            var result = default(WifiConnectResult);
            try
            {
                using var cancellationSource = new CancellationTokenSource(APPLY_SETTINGS_TIMEOUT);

                UpdateWifiConnectionStatus(DeviceWifiConnectionStatus.SENDING_CREDENTIALS);

                // The callback runs when the device accepts the credentials and forces the
                // CONNECTED_TO_DEVICE status before the final result arrives.
                result = await SelectedDevice.ConnectToWifiNetwork(_networkConfiguration, onConnectedToDevice: () =>
                {
                    metricApplyWiFiSettings.Succeeded();
                    this._connectionStatus.SetStatus(DeviceWifiConnectionStatus.CONNECTED_TO_DEVICE, forceUpdate: true);
                }, cancellationSource.Token);

                UpdateWifiConnectionStatus(result.ConnectedToComputer
                    ? DeviceWifiConnectionStatus.IS_CONNECTED
                    : DeviceWifiConnectionStatus.FAILED_TO_CONNECT
                );

                // Reloads from the device so the panel shows the configuration the device now
                // reports.
                PopulateFields(SelectedDevice);
            }
            catch (TaskCanceledException)
            {
                UpdateWifiConnectionStatus(forceUpdate: true);
            }
            catch (Exception ex)
            {
                metricApplyWiFiSettings.Failed(ex);
                UpdateWifiConnectionStatus(DeviceWifiConnectionStatus.ERROR_DURING_PROCESS, forceUpdate: true);
                throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED, ex);
            }
            finally
            {
                // Runs on every outcome; if the call threw, the result is still default, so both
                // connected flags are false.
                MixPanelTrackingManager.TrackWifiConnectAttempted(
                    SelectedDevice, false, _networkConfiguration,
                    this.UseManualNetworkNameInput, result.ConnectedToNetwork, result.ConnectedToComputer
                );
            }
        }

        /// <summary>
        /// Sends only SSID, password and the settings port, with a five-minute token whose Cancel
        /// is given to the status panel so the user can stop the attempt. The device reports
        /// progress through the status overload.
        /// </summary>
        private async Task AttemptAutomaticWifiConnectAsync()
        {
            var metricApplyWiFiSettings = LiveProductionMetricFactory.InitiateNewApplyWiFiSettingsMetric(true);

            var result = default(WifiConnectResult);
            try
            {
                using var source = new CancellationTokenSource(AUTO_CONNECT_TIMEOUT);
                this._connectionStatus.SetCancelAction(source.Cancel);

                var connectInput = new AutoWifiConnectInput(SelectedWifiNetwork, SelectedWifiPassword, _studioSettingsReceiverPort);

                result = await SelectedDevice.AutoConnectToWifiNetwork(
                    connectInput, UpdateWifiConnectionStatus, source.Token
                );

                // Finishing without reaching this computer counts as an auto-connect failure and
                // is handled by the filtered catch below.
                if (!result.ConnectedToComputer)
                {
                    throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_AUTOMATIC_CONNECT_FAILED);
                }

                metricApplyWiFiSettings.Succeeded();
                PopulateFields(SelectedDevice);
            }
            catch (TaskCanceledException)
            {
                UpdateWifiConnectionStatus(forceUpdate: true);
            }
            catch (ErrorCodeException errorCodeException) when (errorCodeException.errorCode == ErrorCode.DEVICE_WIFI_AUTOMATIC_CONNECT_FAILED)
            {
                // Specific failure case where we expect the user to manually configure Wifi settings
                // as opposed to all other generic failure cases
                metricApplyWiFiSettings.Failed(errorCodeException);
                // Switches to advanced settings so the next attempt uses the manual apply path,
                // then rethrows for ConnectToWifiNetwork to show. An exception thrown from the
                // generic catch is not caught by this clause, so other failures leave the mode
                // unchanged.
                SetUseAdvancedSettings(true);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure shows the error status and is wrapped in the auto-connect
                // code.
                metricApplyWiFiSettings.Failed(ex);
                UpdateWifiConnectionStatus(DeviceWifiConnectionStatus.ERROR_DURING_PROCESS, forceUpdate: true);
                throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_AUTOMATIC_CONNECT_FAILED, ex);
            }
            finally
            {
                // The cancel action is removed in every case, because its token source is disposed
                // when the try block exits.
                this._connectionStatus.ClearCancelAction();

                // Records the configuration the device reports it applied, not the panel's edited
                // one.
                MixPanelTrackingManager.TrackWifiConnectAttempted(SelectedDevice,
                    true,
                    networkConfig: result.AppliedConfig,
                    this.UseManualNetworkNameInput,
                    result.ConnectedToNetwork, result.ConnectedToComputer
                );
            }
        }

        #endregion
    }
}
