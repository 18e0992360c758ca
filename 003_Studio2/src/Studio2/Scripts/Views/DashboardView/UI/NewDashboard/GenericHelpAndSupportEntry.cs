/*
 * Drives one row of the help-and-support popup. Depending on which button method the UI binds, it
 * opens a help article, a floating panel or the log folder, copies the build version, or toggles
 * device debug recording. Initialize stores the services and the owner's close callback and
 * subscribes to device add and remove events; Dispose drops that subscription. Every button ends
 * in OnEntrySelected, which logs a Mixpanel click, runs the close callback and raises a value
 * change so text and flag bindings refresh.
 */
using System;
using Assets.Studio2.Scripts.UI;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Notifications;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    [RequireComponent(typeof(Assets.Studio2.Scripts.UI.MultiImageButton.MultiImageButton))]
    public class GenericHelpAndSupportEntry : SerializedPropertyBase, IDisposable
    {
        [SerializeField]
        private HelpArticles _helpArticle;

        private global::Studio2.Scripts.Managers.IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private IJalvorixDeviceManager _jalvorixDeviceManager;
        private ISceneManager _sceneManager;
        private Action _onEntrySelectedAction;

        /// <summary>
        /// Must run before Dispose, OnPanelOpen or any button, since they use the stored services
        /// and callback.
        /// </summary>
        public void Initialize(
            global::Studio2.Scripts.Managers.IStudioMixPanelTrackingManager mixPanelTrackingManager,
            IJalvorixDeviceManager jalvorixDeviceManager,
            ISceneManager sceneManager,
            Action onEntrySelectedAction)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _jalvorixDeviceManager = jalvorixDeviceManager;
            _sceneManager = sceneManager;
            _onEntrySelectedAction = onEntrySelectedAction;

            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        public void Dispose()
        {
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        /// <summary>
        /// Device changes refresh the bindings, because the recording text depends on the device
        /// manager's state.
        /// </summary>
        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs e)
        {
            RaiseOnValueChanged();
        }

        #region Initialize panel

        public void OnPanelOpen()
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Tracking happens before the callback closes the popup, and the raise afterwards updates
        /// this entry's texts, such as the recording label.
        /// </summary>
        private void OnEntrySelected(string eventName)
        {
            _mixPanelTrackingManager.TrackHeaderHelpSupportPanelButtonClicked(eventName);
            _onEntrySelectedAction.Invoke();
            RaiseOnValueChanged();
        }

        #endregion

        #region Recording

        private void StartDriverRecording()
        {
            // Recording is enabled before the notification is built, so the message shows the
            // filename the motion engine reports once recording is on.
            _jalvorixDeviceManager.MotionEngine.SetRecordingEnabled(true);
            var notification = new BaseNotification(
                "Recording debug data to <b>" + _jalvorixDeviceManager.MotionEngine.DriverRecordingFilename + "</b>",
                NotificationType.INFO,
                "Stop recording",
                StopDriverRecording,
                true);
            // Shown as a persistent notification under a fixed key; its action button calls
            // StopDriverRecording, so recording can be stopped without reopening the popup.
            NotificationPanelManager.TryShowPersistentNotification(PersistentNotifications.ONGOING_DRIVER_RECORDING, notification);
        }

        private void StopDriverRecording()
        {
            // The filename is read before recording is disabled, so the saved message names the
            // file as it was reported during recording.
            var filename = _jalvorixDeviceManager.MotionEngine.DriverRecordingFilename;
            _jalvorixDeviceManager.MotionEngine.SetRecordingEnabled(false);
            // The persistent notification is removed under the same key it was shown with, then a
            // one-off message offers to open the recordings folder.
            NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.ONGOING_DRIVER_RECORDING);
            NotificationSystem.Log(
                "Debug data recording saved to <b>" + filename + "</b>" ,
                NotificationType.INFO,
                "Open folder",
                StudioRuntimeUnity.OpenDeviceRecordingsFolder);
        }

        #endregion

        #region Texts

        public string SceneIDLabel => $"Scene ID: {_sceneManager.activeSceneId}";
        public string BuildVersionText => BuildVersionFileReader.EnvironmentVersion;
            
        public string DriverRecordingText
        {
            get
            {
                // Checked in order: an active recording comes first, so while recording is enabled
                // the stop label is shown whatever CanEnableDriverRecording returns.
                if (IsDriverRecordingEnabled)
                    return "Stop device recording";
                if (CanEnableDriverRecording)
                    return "Start device recording";
                
                return "No Wi-Fi devices to record";
            }
        }

        #endregion

        #region Flags
        public bool IsDriverRecordingEnabled => _jalvorixDeviceManager.MotionEngine.IsDriverRecordingEnabled;
        
        public bool CanEnableDriverRecording => true;

        #endregion


        #region Buttons

        public void OpenHelpArticle()
        {
            global::Studio2.Scripts.Utilities.UiUtilities.OpenArticle(_helpArticle);
            OnEntrySelected(global::Studio2.Scripts.Managers.MixpanelPropertiesBuilder.ToMixpanelFormat(_helpArticle));
        }

        public void ToggleDriverRecording()
        {
            // Chooses by the engine's current state; both directions are reported under the same
            // event name below.
            if (_jalvorixDeviceManager.MotionEngine.IsDriverRecordingEnabled)
            {
                StopDriverRecording();
            }
            else
            {
                StartDriverRecording();
            }

            OnEntrySelected("enable_driver_recording");
        }

        public void OpenLogFilesFolder()
        {
            StudioRuntimeUnity.OpenStudioLogFilesFolder();
            OnEntrySelected("log_files");
        }

        public void OpenWhatsNewPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.WHATS_NEW_PANEL_V2);
            OnEntrySelected("whats_new");
        }

        public void OpenKeyboardShortcutsPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.KEYBOARD_SHORTCUTS_PANEL);
            OnEntrySelected("keyboard_shortcuts");
        }

        public void OpenAboutPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.ABOUT_PANEL);
            OnEntrySelected("about");
        }

        public void CopyBuildVersionToClipboard()
        {
            // Copies the same text that the BuildVersionText binding shows to the system
            // clipboard.
            GUIUtility.systemCopyBuffer = BuildVersionText;
            
            NotificationSystem.Log(
                "Build version copied to clipboard", 
                NotificationType.INFO);

            OnEntrySelected("studio_version");
        }

        #endregion
    }
}
