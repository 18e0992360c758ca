/*
 * A list entry for one remote phone app device, tracking its pairing handshake. Pairing events
 * from the device drive IsDevicePairing: a received request sets it, and a paired or denied result
 * clears it. Each change raises onValueChanged so StatusMessage, ShowConnectButton and
 * IsInteractable refresh. Paired and unpaired events also post user notifications, and paired or
 * denied results send tracking events. The owner must call Initialize before these events fire,
 * because the handlers use the tracking manager it supplies. Pair and unpair requests are async
 * void and report failures in an error popup.
 */
using Entities.Abstractions.Remote;
using Entities.Persistence.Notifications;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using StudioRuntimes;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedPhoneAppsEntry : SelectedListDataViewEntryWithProperty<IJalvorixGenericDevice>
    {
        private DeviceManagerDevicesList _devicesList;
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private IRemoteApiDeviceManager _remoteApiDeviceManager;
        private ILogger _logger;

        public bool IsDevicePaired => value.isPaired;
        /// <summary>
        /// Set by this entry's pairing events and kept separate from the device's own isPaired
        /// flag.
        /// </summary>
        public bool IsDevicePairing { get; set; }
        public bool IsInteractable => !IsDevicePairing;
        /// <summary>
        /// The connect button appears only when no request is pending and the device is unpaired.
        /// While a request is pending, the button is hidden and the entry is not interactable.
        /// </summary>
        public bool ShowConnectButton => !IsDevicePairing && !IsDevicePaired;
        public string StatusMessage => GetStatusMessage();

        public override string displayName => value.deviceName;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            value.onDevicePaired += OnDevicePaired;
            value.onDevicePairRequestDenied += OnDevicePairRequestDenied;
            value.onDevicePairRequestReceived += OnDevicePairRequestReceived;
            value.onDeviceUnpaired += OnDeviceUnpaired;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            // Every handler added in OnEntryStart is removed here, so the device stops calling
            // into a destroyed entry.
            value.onDevicePaired -= OnDevicePaired;
            value.onDevicePairRequestDenied -= OnDevicePairRequestDenied;
            value.onDevicePairRequestReceived -= OnDevicePairRequestReceived;
            value.onDeviceUnpaired -= OnDeviceUnpaired;
        }

        public void Initialize(ILogger logger, IRemoteApiDeviceManager remoteApiDeviceManager, IStudioMixPanelTrackingManager mixPanelTrackingManager,
            DeviceManagerDevicesList devicesList)
        {
            // The logger is scoped to this entry type and to this Unity object.
            _logger = logger.ForContext<ConnectedPhoneAppsEntry>().WithUnityContext(this);
            _remoteApiDeviceManager = remoteApiDeviceManager;
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _devicesList = devicesList;
        }

        private void OnDevicePaired(object sender, PairEventArgs e)
        {
            // Clearing the pending state also refreshes the view before the notification and
            // tracking event go out.
            SetIsPairing(false);

            NotificationSystem.Log($"Face Capture app connected - {value.deviceName}", NotificationType.Success);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_ESTABLISHED);
        }

        private void OnDevicePairRequestDenied(object sender, PairEventArgs e)
        {
            SetIsPairing(false);

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_REJECTED);
        }

        private void OnDevicePairRequestReceived(object sender, PairEventArgs e)
        {
            SetIsPairing(true);
        }

        private void OnDeviceUnpaired(object sender, PairEventArgs e)
        {
            NotificationSystem.Log($"Face Capture app disconnected - {value.deviceName}", NotificationType.Warning);

            // No pairing flag changes here, but the view is refreshed so the texts derived from
            // isPaired update.
            RaiseOnValueChanged();
        }

        public void SetIsPairing(bool isPairing)
        {
            IsDevicePairing = isPairing;
            RaiseOnValueChanged();
        }

        public string GetStatusMessage()
        {
            // A pending request takes priority over the paired state, so a paired device with a
            // pending request shows the waiting text.
            if (IsDevicePairing)
            {
                return "Waiting for pairing response in app";
            }

            if (IsDevicePaired)
            {
                return "Click to unpair from app";
            }

            return "Click to send paring request";
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its errors. Pairing
        /// exceptions are caught here and shown in an error popup anchored to this entry's
        /// transform.
        /// </summary>
        public async void RequestPairing()
        {
            try
            {
                await StudioRuntimeUnity.PairToRemoteDevice(value);
            }
            catch (System.Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_PAIR_FAILED, ex, transform);
            }
        }

        public async void Unpair()
        {
            try
            {
                // Unpair failures are handled the same way as pairing failures, using the unpair
                // error code.
                await value.UnPairDevice();
            }
            catch (System.Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_UNPAIR_FAILED, ex, transform);
            }
        }
    }
}
