/*
 * Drives a three-stage Wi-Fi connection diagram (device, network, computer) from a
 * DeviceWifiConnectionStatus. SetStatus is the one place that derives all visible state: the
 * status text, the help article, the three colors and the two dot animators, after which it raises
 * onValueChanged. Connection stages are compared by enum order, so the enum's declaration order
 * decides which stages count as reached. A cancel action can be attached. Cancelling re-renders
 * the current status with "Cancelling" text before invoking that action.
 */
using System;
using StudioRuntimes.JalvorixDevices;
using Assets.Studio2.Scripts.UI;
using Entities.Extensions;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi
{
    public class DeviceWifiConnectionStatusPanel : SerializedPropertyBase
    {
        [SerializeField] private WifiConnectingDots _networkConnectingDots;
        [SerializeField] private WifiConnectingDots _computerConnectingDots;

        private IJalvorixDevice _device;
        private DeviceWifiConnectionStatus _status;
        private Action _statusCancelAction;
        private HelpArticles? _statusHelpArticle;

        /// <summary>
        /// These checks depend on enum order: any status declared at or after Connected_to_network
        /// counts as network connected, and likewise for Connected_to_computer.
        /// </summary>
        private bool _networkConnected => _status >= DeviceWifiConnectionStatus.Connected_to_network;
        private bool _computerConnected => _status >= DeviceWifiConnectionStatus.Connected_to_computer;

        private Color _connectedColor => StudioColorManager.GetColor(UIColorTags.InputDeviceStatusConnected);
        private Color _notConnectedColor => StudioColorManager.GetColor(UIColorTags.InputDeviceStatusDisconnected);
        private Color _connectingColor => StudioColorManager.GetColor(UIColorTags.InputDeviceConnectionWifi);
        private Color _errorColor => StudioColorManager.GetColor(UIColorTags.InputDeviceStatusError);

        public bool ShowCancelButton => _statusCancelAction != null;
        /// <summary>
        /// The status text is shown only when it holds non-whitespace content.
        /// </summary>
        public bool ShowStatusText => !string.IsNullOrWhiteSpace(StatusText);
        public bool ShowHelpLink => _statusHelpArticle.HasValue;
        public bool ShowNetworkConnectionSpinner => _status == DeviceWifiConnectionStatus.Scanning_for_3rd_party_networks
            || _status == DeviceWifiConnectionStatus.Scanning_for_nearby_networks;

        public bool IsCancelling { get; private set; }
        public string StatusText { get; private set; }
        public string HelpLinkText => "Read our guide";
        public Color DeviceColor { get; private set; }
        public Color NetworkColor { get; private set; }
        public Color ComputerColor { get; private set; }
        public Sprite DeviceIcon { get; private set; }

        public void SetSelectedDevice(DeviceLibrary.InputDevices inputDevice, bool isWifiConnected)
        {
            DeviceIcon = InputDeviceUtilities.GetInputDeviceIcon(inputDevice, SpriteSizes.LARGE);
            // A device already on Wi-Fi starts fully connected, and any other device starts
            // disconnected. The update is forced so the fields refresh even if the status is
            // unchanged.
            SetStatus(isWifiConnected ? DeviceWifiConnectionStatus.Connected_to_computer : DeviceWifiConnectionStatus.Disconnected_from_network,
                null, true);
        }

        public void ResetValues()
        {
            DeviceIcon = null;
            _statusCancelAction = null;
            IsCancelling = false;
            
            // The update is forced because the status may already be Disconnected_from_network,
            // and the cleared icon and cancel state still need a refresh.
            SetStatus(DeviceWifiConnectionStatus.Disconnected_from_network, null, true);
        }

        public void SetStatus(DeviceWifiConnectionStatus status, string customStatusText = null, bool forceUpdate = false)
        {
            // Without this check, a repeated status would stop and restart the dot animations.
            if (_status == status && !forceUpdate)
            {
                return;
            }

            _status = status;
            
            _statusHelpArticle = TryGetStatusHelpArticle();
            // A custom text replaces the status description, and null or whitespace falls back to
            // the description.
            StatusText = string.IsNullOrWhiteSpace(customStatusText) ? _status.GetDescription() : customStatusText;
            DeviceColor = _connectedColor;
            NetworkColor = _networkConnected ? _connectedColor : _notConnectedColor;
            ComputerColor = _computerConnected ? _connectedColor : _notConnectedColor;
            // As a baseline both animators stop, showing the connected color once their stage is
            // reached. The switch below then overrides this for an in-progress or failed stage.
            _networkConnectingDots.StopConnecting(_networkConnected);
            _computerConnectingDots.StopConnecting(_computerConnected);

            switch (_status)
            {
                // Only these four statuses override the baseline. For example,
                // Invalid_Wifi_Settings turns the network link and its dots to the error color,
                // and the help article becomes WIFI_SETTINGS_APPLY_FAILED.
                case DeviceWifiConnectionStatus.Connecting_to_network:
                    NetworkColor = _connectingColor;
                    _networkConnectingDots.StartConnecting();
                    break;
                case DeviceWifiConnectionStatus.Invalid_Wifi_Settings:
                    NetworkColor = _errorColor;
                    _networkConnectingDots.StopConnecting(connectionError: true);
                    break;
                case DeviceWifiConnectionStatus.Contacting_computer:
                    ComputerColor = _connectingColor;
                    _computerConnectingDots.StartConnecting();
                    break;
                case DeviceWifiConnectionStatus.Failed_to_contact_computer:
                    ComputerColor = _errorColor;
                    _computerConnectingDots.StopConnecting(connectionError: true);
                    break;
            }

            RaiseOnValueChanged();
        }

        public void SetCancelAction(Action cancelAction)
        {
            _statusCancelAction = cancelAction;
            // Setting or clearing the action resets IsCancelling and re-renders the current status
            // with its normal text.
            SetIsCancelling(false);
        }

        private void SetIsCancelling(bool isCancelling)
        {
            IsCancelling = isCancelling;
            // The update is forced so the "Cancelling" text applies even though the status is
            // unchanged. SetStatus already raises onValueChanged, so the next line raises it a
            // second time.
            SetStatus(_status, IsCancelling ? "Cancelling" : null, true);
            
            RaiseOnValueChanged();
        }

        public void ClearCancelAction()
        {
            SetCancelAction(null);
        }

        public bool IsConnecting()
        {
            // Scanning, connecting to the network and contacting the computer count as in
            // progress, while connected, failed and disconnected statuses do not.
            switch (_status)
            {
                case DeviceWifiConnectionStatus.Scanning_for_3rd_party_networks:
                case DeviceWifiConnectionStatus.Scanning_for_nearby_networks:
                case DeviceWifiConnectionStatus.Connecting_to_network:
                case DeviceWifiConnectionStatus.Contacting_computer:
                    return true;
                default:
                    return false;
            }
        }

        #region Status help

        private HelpArticles? TryGetStatusHelpArticle()
        {
            switch (_status)
            {
                case DeviceWifiConnectionStatus.Invalid_Wifi_Settings:
                    return HelpArticles.WIFI_SETTINGS_APPLY_FAILED;
                case DeviceWifiConnectionStatus.Failed_to_contact_computer:
                    return HelpArticles.WIFI_NOT_APPEARING_GENERAL;
                default:
                    return null;
            }
        }

        /// <summary>
        /// ShowHelpLink controls when this is offered. With no article set, the enum's default
        /// value is passed.
        /// </summary>
        public void OpenHelpLink() => UiUtilities.OpenArticle(_statusHelpArticle.GetValueOrDefault());

        #endregion


        public void CancelAction()
        {
            // The cancelling state and text are shown before the action runs. The action is not
            // cleared here, so ShowCancelButton stays true until ClearCancelAction or
            // SetCancelAction replaces it.
            SetIsCancelling(true);
            _statusCancelAction?.Invoke();
        }
    }
}
