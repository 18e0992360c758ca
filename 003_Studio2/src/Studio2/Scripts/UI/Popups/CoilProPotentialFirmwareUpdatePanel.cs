/*
 * Shows a possible-firmware-update popup at most once per panel instance: the first TryShowPanel
 * call sets a flag, stores the version text, records a tracking event, opens the panel and then
 * notifies bound views, and later calls return immediately.
 */
using DeviceLibrary.Models;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class CoilProPotentialFirmwareUpdatePanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL;

        public string LatestFirmwareVersionText { get; private set; }

        private bool _shownThisSession;

        public void TryShowPanel(FirmwareVersion latestVersion, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            if (_shownThisSession)
            {
                return;
            }

            _shownThisSession = true;
            // The version is formatted by its own ToString, with a "v" in front.
            LatestFirmwareVersionText = $"Latest firmware: v{latestVersion}";
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL_SHOWN);
            OpenFloatingPanel();
            RaiseOnValueChanged();
        }
    }

}
