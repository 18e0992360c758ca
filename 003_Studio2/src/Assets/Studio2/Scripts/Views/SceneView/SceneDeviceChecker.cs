/*
 * Reacts to connection changes of coil and live input devices by showing onboarding panels,
 * firmware update prompts and notifications. It keeps first-seen flags and the last known coil
 * firmware in saved player preferences. The class holds no state of its own: each decision reads
 * the manager's latest firmware versions and the preference store, so first-time panels are shown
 * once across calls.
 */
using Entities.Animation.Actions.LiveActions;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.Popups;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Managers;
using static Entities.Persistence.Notifications.NotificationSystem;
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneDeviceChecker
    {
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        
        public SceneDeviceChecker(IJalvorixDeviceManager jalvorixDeviceManager, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _jalvorixDeviceManager = jalvorixDeviceManager;
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }
        
        /// <summary>
        /// Does nothing in clip isolation mode or when the coil is not live. The first live coil
        /// only records that a coil has been seen, saves that, and may open onboarding. Later
        /// connections compare the latest firmware with the stored check; when it is newer, they
        /// show the update panel and register that version as the latest known one.
        /// </summary>
        public void OnCoilProConnectionStateChanged(UICoilDevice coil)
        {
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                return;
            }

            if (coil.IsLive)
            {
                if (StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro)
                {
                    var latestFirmwarePath = _jalvorixDeviceManager.GetLatestCoilFirmwareVersion();
                    var firmwareCheck = StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck;

                    if (firmwareCheck.IsNewerFirmware(latestFirmwarePath))
                    {
                        FloatingPanel.Get<CoilProPotentialFirmwareUpdatePanel>(FloatingPanelIdentity.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL).TryShowPanel(latestFirmwarePath, _mixPanelTrackingManager);
                        StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.RegisterLatestKnownFirmware(latestFirmwarePath);
                    }
                }
                else
                {
                    StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro = true;
                    StudioRuntimeUnity.playerPrefs.Save();

                    if (StudioRuntimeUnity.playerPrefs.ShowOnboardingContent)
                    {
                        FloatingPanel.Open(FloatingPanelIdentity.COIL_PRO_ONBOARDING);
                    }
                }
            }
        }

        /// <summary>
        /// Every connection is tracked. Golem devices log a connected notice, or a warning when
        /// disconnected, and open a one-time onboarding panel on their first connection when
        /// onboarding is enabled. Other devices are checked against liveInput.IsLive rather than
        /// the isLive argument, and only the glove kinds below are examined further.
        /// </summary>
        public void OnLiveActionConnectionStateChanged(UILiveInput liveInput, bool isLive)
        {
            if (isLive)
            {
                _mixPanelTrackingManager.TrackLiveActionConnected(liveInput);
            }

            if (liveInput.InputDevice == DeviceLibrary.InputDevices.Golem)
            {
                if (isLive)
                {
                    if (!StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown && StudioRuntimeUnity.playerPrefs.ShowOnboardingContent)
                    {
                        StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown = true;
                        StudioRuntimeUnity.playerPrefs.Save();

                        FloatingPanel.Open(FloatingPanelIdentity.ONBOARDING_GOLEM_FIRST_TIME_CONNECTED);
                    }

                    Log(InputDeviceUtilities.GetDeviceConnectionChangedMessage(liveInput, true));
                    return;
                }

                Log(InputDeviceUtilities.GetDeviceConnectionChangedMessage(liveInput, false),
                    NotificationType.WARNING);
                
                return;
            }

            if (liveInput.IsLive)
            {
                // Glove firmware checks are stored per glove and looked up by the item's name. A
                // missing check, or a version that is not newer, ends the call without a
                // notification.
                if (liveInput.InputDevice == DeviceLibrary.InputDevices.SmartgloveLeft ||
                    liveInput.InputDevice == DeviceLibrary.InputDevices.SmartgloveRight)
                {
                    var gloveFirmwareVersion = _jalvorixDeviceManager.GetLatestSmartgloveFirmwareVersion();
                    var firmwareCheck = StudioRuntimeUnity.playerPrefs.GetSmartgloveFirmwareCheck(liveInput.Name);

                    if (firmwareCheck == null || !firmwareCheck.IsNewerFirmware(gloveFirmwareVersion))
                    {
                        return;
                    }

                    INotification notification = null;
                    // notification is declared first so the OK callback can capture the variable
                    // and remove the very notification that Log returns.
                    notification = Log("New firmware might be available for your " + liveInput.InputDevice.GetDescription(), NotificationType.WARNING, "OK", () => RemoveNotification(notification), true);
                    return;
                }
            }
            
            // The V2 block repeats the same check against the V2 firmware version. The first block
            // has already returned for version 1 gloves, so at most one notification is logged per
            // call.
            if (liveInput.IsLive)
            {
                if (liveInput.InputDevice == DeviceLibrary.InputDevices.SmartgloveV2Left ||
                    liveInput.InputDevice == DeviceLibrary.InputDevices.SmartgloveV2Right)
                {
                    var gloveV2FirmwareVersion = _jalvorixDeviceManager.GetLatestSmartgloveV2FirmwareVersion();
                    var firmwareCheck = StudioRuntimeUnity.playerPrefs.GetSmartgloveFirmwareCheck(liveInput.Name);

                    if (firmwareCheck == null || !firmwareCheck.IsNewerFirmware(gloveV2FirmwareVersion))
                    {
                        return;
                    }

                    INotification notification = null;
                    notification = Log("New firmware might be available for your " + liveInput.InputDevice.GetDescription(), NotificationType.WARNING, "OK", () => RemoveNotification(notification), true);
                }
            }
        }
    }
}
