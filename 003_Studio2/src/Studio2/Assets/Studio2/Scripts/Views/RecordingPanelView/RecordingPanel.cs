/*
 * Drives the recording controls of a panel by exposing state as properties and calling
 * RaiseOnValueChanged whenever an input to those properties changes; nearly every subscribed event
 * does only that. Starts from the keyboard shortcut, ToggleRecord or scene command events all end
 * in StartRecording, which may run a ticking countdown before asking ScenePresenter to record.
 * Stops go through StopRecordingOrCountdown, which cancels a running countdown first and otherwise
 * stops the recording while a progressor task tracks the processing. Scene command handlers and
 * the shortcut are attached on scene load and dropped on unload or destroy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Entities.Persistence.Notifications;
using Jalvorix.Configuration;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.RecordedClipRatingPanel;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Studio2.Scripts.UI;
using Serilog;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Views.RecordingPanelView
{
    public class RecordingPanel : SerializedPropertyBase
    {
        #region Fields

        /// <summary>
        /// Tick length of the countdown loop. The slider advances 0.01 per tick, so one sweep takes
        /// about 100 ticks, matching the 1000 ms that each counted second lasts.
        /// </summary>
        private const int COUNTDOWN_SLIDER_SPEED_MILLISECONDS = 10;
        /// <summary>
        /// Threshold in seconds for the long-clip warning, read once per instance with a default of
        /// 300. It arms the recording timer event and feeds HasExceededRecommendedClipLength and
        /// its info text.
        /// </summary>
        private readonly float _recordingWarningAfterSeconds = SettingsManager.Current.GetValue<int>("FeatureFlags.RecordingWarningAfterSeconds", 300);

        [Header("References")]
        [SerializeField]
        private TextMeshProUGUI countdownText;
        [SerializeField] 
        private FloatingPanelHookOnRequest calibrationPanelHook;
        [SerializeField]
        private LocalTimer recordingTimer;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;
        
        public string ClipNamePlaceholderText { get; } = "Clip";

        private IStudioScene _activeScene;
        private StudioRuntimeTask _processingRecordingProgressor;

        private CalibrationRecommendationPanel _mCalibrationRecommendationPanel;
        /// <summary>
        /// Looked up on first use and then cached; StartRecording and ToggleRecordAsync both read
        /// its IsVisible state.
        /// </summary>
        private CalibrationRecommendationPanel _calibrationRecommendationPanel
        {
            get
            {
                if(_mCalibrationRecommendationPanel == null)
                    _mCalibrationRecommendationPanel = Jalvorix.Smartsuit.Studio.FloatingPanel.Get<CalibrationRecommendationPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
                
                return _mCalibrationRecommendationPanel;
            }
        }

        private bool _isRecording => ScenePresenter.instance.IsRecording;

        /// <summary>
        /// Set true when the count reaches zero, or directly when no countdown is configured. It
        /// stays false if the countdown is cancelled, which makes StartRecording skip the record
        /// request.
        /// </summary>
        private bool _countdownFinished;

        private RecordingAllowedStates _recordingAllowedState;
        private bool _recordingAllowed => _recordingAllowedState == RecordingAllowedStates.ALLOWED;
        
        private ILogger _logger;
        
        private ShortcutsManager _shortcutsManager => StudioRuntimeUnity.shortcutsManager;

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            
            _logger = Logger.GetLogger<RecordingPanel>().WithUnityContext(this);
            
            // Every handler registered here is removed again in OnDestroy; most of them only call
            // RaiseOnValueChanged so that bound properties re-evaluate.
            recordingTimer.onSecondsTimerReached += RecordingTimer_onSecondsTimerReached;
            ScenePresenter.instance.onRecordingAllowedStateChanged += ScenePresenter_onRecordingAllowedStateChanged;
            ScenePresenter.instance.onActorPairingChanged += ScenePresenter_onActorPairingChanged;
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;

            ResetValues();
        }

        protected void OnDestroy()
        {
            recordingTimer.onSecondsTimerReached -= RecordingTimer_onSecondsTimerReached;
            ScenePresenter.instance.onRecordingAllowedStateChanged -= ScenePresenter_onRecordingAllowedStateChanged;
            ScenePresenter.instance.onActorPairingChanged -= ScenePresenter_onActorPairingChanged;
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

            DisposeActiveScene();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// A null scene signals an unload; any other value is treated as a newly loaded scene.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            if (e != null)
            {
                OnSceneLoaded(e);
            }
            else
            {
                OnSceneUnloaded();
            }
        }

        #endregion

        #region Commands

        private void Scene_onStartRecordingCommand(object sender, CommandAPIRecordingInput args)
        {
            // Runs on the main thread through AsyncThread. The requested timespan is converted to
            // seconds for TimeLong, and the command's own filename is used instead of the custom
            // clip name.
            AsyncThread.RunOnMainThread(async () =>
            {
                _mixPanelTrackingManager.TrackCommandAPICalled("record_start");
                
                ScenePresenter.instance.DeselectActiveClip();
                // Yields briefly after deselecting the active clip, so the recording starts in a
                // later continuation than the deselection.
                await Task.Delay(1);
                await StartRecording(new TimeLong((float) args.timespan.TotalSeconds), args.filename);
            });
        }

        private void Scene_onStopRecordingCommand(object sender, CommandAPIRecordingInput args)
        {
            AsyncThread.RunOnMainThread(async () =>
            {
                _mixPanelTrackingManager.TrackCommandAPICalled("record_stop");
                
                // backToLive is inverted into setAsActiveClip, so a command that does not go back
                // to live keeps the new clip active. A running countdown is cancelled instead of
                // stopping anything.
                await StopRecordingOrCountdown(new TimeLong((float) args.timespan.TotalSeconds), !args.backToLive);
            });
        }

        #endregion

        #region Data

        /// <summary>
        /// Returns the panel to its idle look. Setting CountdownText to null also ends a running
        /// StartRecordingCountdown loop, because that loop's condition is IsCountdownActive.
        /// </summary>
        public void ResetValues()
        {
            ShowRecordStopButton = _isRecording;
            countdownText.color = StudioColorManager.GetColor(UI.ColorManagement.UIColorTags.PrimaryTextNormal);
            CountdownSliderValue = 1;
            CountdownText = null;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Scene commands and the record-clip shortcut are live only while a scene is loaded;
        /// DisposeActiveScene detaches them again.
        /// </summary>
        private void OnSceneLoaded(IStudioScene studioScene)
        {
            _activeScene = studioScene;

            _activeScene.onStartRecordingCommand += Scene_onStartRecordingCommand;
            _activeScene.onStopRecordingCommand += Scene_onStopRecordingCommand;

            _shortcutsManager.SubscribeToKeyboardShortcut("record-clip", ToggleRecord);
            
            ResetValues();
            RaiseOnValueChanged();
        }

        private void OnSceneUnloaded()
        {
            DisposeActiveScene();
        }

        private void DisposeActiveScene()
        {
            if (_activeScene != null)
            {
                _activeScene.onStartRecordingCommand -= Scene_onStartRecordingCommand;
                _activeScene.onStopRecordingCommand -= Scene_onStopRecordingCommand;
                _activeScene = null;
            }

            // The shortcut is removed even when no scene was active.
            _shortcutsManager.UnsubscribeFromKeyboardShortcut("record-clip", ToggleRecord);
        }

        private void RecordingTimer_onSecondsTimerReached(object sender, float triggerTime)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// When a recording is stopped with setAsActiveClip true, its progressor is left at 0.9;
        /// the next isolation-mode change completes it and removes it here.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            FinishRecordingProgressor();
            
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onRecordingAllowedStateChanged(object sender, RecordingAllowedStateChangedEventArgs args)
        {
            // The description doubles as the disabled tooltip and as the warning logged when a
            // blocked start is attempted.
            _recordingAllowedState = args.State;
            RecordingDisabledTooltip = args.Description;
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActorPairingChanged(object sender, LiveInputPairArgs e)
        {
            RaiseOnValueChanged();
        }
        
        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            RaiseOnValueChanged();
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        /// <summary>
        /// While recording, the panel always shows; otherwise clip isolation, calibration or
        /// actor-profile editing hides it.
        /// </summary>
        public bool ShowPanel =>
            StudioUIManager.uiContextManager.IsRecording.Value || (
                !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value &&
                !StudioUIManager.uiContextManager.isCalibrationInProgress.Value &&
                !StudioUIManager.uiContextManager.isActorProfileEditActive.Value);

        /// <summary>
        /// Enabled while recording so the button can stop the recording; otherwise enabled only
        /// when the allowed state is ALLOWED.
        /// </summary>
        public bool EnableRecordButton => _isRecording || _recordingAllowed;

        public bool CanStartRecording => !_isRecording && _recordingAllowed;

        /// <summary>
        /// A countdown is active exactly while CountdownText holds a value. StartRecordingCountdown
        /// sets it, and ResetValues or reaching zero clears it.
        /// </summary>
        public bool IsCountdownActive => CountdownText != null;

        /// <summary>
        /// Set from the recording state after a start, a stop or a reset, and also toggled by
        /// hovering over the countdown text.
        /// </summary>
        public bool ShowRecordStopButton { get; private set; }

        public bool ShowRecordStartButton => !_isRecording && (!IsCountdownActive);

        public bool SetRecordingTimer => _isRecording && !IsCountdownActive;

        public string CountdownText { get; private set; }

        public string CustomClipNameText => StudioRuntimeUnity.playerPrefs.CustomRecordedClipName;

        public string RecordingDisabledTooltip { get; private set; }

        public string RecordStopButtonTooltip
        {
            get
            {
                if(!IsCountdownActive)
                    return "Stop and save the recording";
                return "Stop the countdown";
            }
        }

        public float CountdownSliderValue { get; private set; }

        public Color RecordButtonOutlineColor
        {
            get
            {
                if (ShowRecordStartButton)
                    return StudioColorManager.GetColor(UI.ColorManagement.UIColorTags.PrimaryIconNormal);
                return StudioColorManager.GetColor(UI.ColorManagement.UIColorTags.RecordButtonNormal);
            }
        }

        /// <summary>
        /// With the default of 300, this turns true once the recording timer reads 300 or more.
        /// </summary>
        public bool HasExceededRecommendedClipLength => recordingTimer.currentTime >= _recordingWarningAfterSeconds;

        /// <summary>
        /// Counts whole minutes only: 300 seconds gives 5, while 90 would truncate to 1.
        /// </summary>
        public string HasExceededRecommendedClipLengthInfoText =>
            "It is currently recommended to limit recordings to " + UiUtilities.SingularPluralCountText((long)(_recordingWarningAfterSeconds / 60), "minute");
        
        #region User Interaction

        /// <summary>
        /// Ignored in states that BlockActionInStates reports. Because the method is async void,
        /// this is where failures of the toggle are caught, and the error code is chosen from the
        /// recording state at the moment of the failure.
        /// </summary>
        public async void ToggleRecord()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, true, false, false))
                return;
            
            try
            {
                await ToggleRecordAsync();
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(_isRecording ? ErrorCode.RECORDING_STOP_FAILED : ErrorCode.RECORDING_START_FAILED, exception, transform);
            }
        }

        private async Task ToggleRecordAsync()
        {
            // A press during a countdown or a recording only stops it; no start is attempted in
            // the same call.
            if (await StopRecordingOrCountdown(TimeLong.zero))
            {
                return;
            }

            // When actors need calibration, the first press only opens the recommendation panel. A
            // second press while that panel is visible falls through, and StartRecording closes
            // the panel before recording.
            if (ScenePresenter.instance.SceneActorsRequireCalibration() && !_calibrationRecommendationPanel.IsVisible)
            {
                calibrationPanelHook.GrabControl();
                return;
            }

            if (CanStartRecording)
            {
                await StartRecording(TimeLong.zero, CustomClipNameText);
            }
        }

        /// <returns>
        /// True if there was either a countdown or a recording to be stopped, False otherwise.
        /// </returns>
        private async Task<bool> StopRecordingOrCountdown(TimeLong stopTime, bool? setAsActiveClip = null)
        {
            // A countdown takes precedence over a recording. When setAsActiveClip is null, the
            // player's isolation-after-recording preference decides.
            if (IsCountdownActive)
            {
                StopCountdown();
                return true;
            }
            if (_isRecording)
            {
                await StopRecording(stopTime, setAsActiveClip ?? StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled.Value);
                return true;
            }
            return false;
        }
        
        private async Task StartRecording(TimeLong time, string clipName)
        {
            if (!CanStartRecording)
            {
                // Should just not end up here, since the button is disabled, but if this were to happen, 
                // no visible warning is given currently, so print to the console at least 
                NotificationSystem.Log(RecordingDisabledTooltip, NotificationType.Warning);
                _logger.Warning("Blocked an attempt to start a recording, since it's not allowed in the current state.\n{RecordingAllowedState}", RecordingDisabledTooltip);
                return;
            }
            
            // Starting closes a visible calibration recommendation, which is how the second press
            // in ToggleRecordAsync proceeds.
            if (_calibrationRecommendationPanel.IsVisible)
                _calibrationRecommendationPanel.CloseFloatingPanel();

            // Marked before the countdown; if no recording results, the MarkStopRecording call
            // below balances it.
            StudioRuntimeUnity.MarkStartRecording();
            
            // The setting is truncated to whole seconds, and a value of 0 or less skips the
            // countdown entirely.
            int recordingCountdown = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value;
            if (recordingCountdown > 0)
            {
                await StartRecordingCountdown();
            }
            else
            {
                _countdownFinished = true;
            }

            // False only when the countdown was cancelled, in which case no record request is
            // made.
            if (_countdownFinished)
            {
                try
                {
                    // A false result and a thrown exception both show RECORDING_START_FAILED. Only
                    // a true result arms the long-clip warning and tracks the start together with
                    // the countdown length.
                    if (await ScenePresenter.instance.RequestRecord(time, clipName))
                    {
                        recordingTimer.SetTimerEvent(_recordingWarningAfterSeconds);

                        _mixPanelTrackingManager.TrackRecordingStarted(recordingCountdown);
                    }
                    else
                    {
                        ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_START_FAILED, null, transform);
                    }
                }
                catch (Exception e)
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_START_FAILED, e, transform);
                }

                ShowRecordStopButton = _isRecording;
            }

            // Covers a cancelled countdown as well as a failed or rejected request.
            if (!_isRecording)
            {
                StudioRuntimeUnity.MarkStopRecording();
            }

            RaiseOnValueChanged();
        }
        
        private async Task StopRecording(TimeLong stopTime, bool setAsActiveClip)
        {
            if (!_isRecording)
            {
                NotificationSystem.Log("No ongoing recording to stop", NotificationType.Warning);
                _logger.Warning("Blocked an attempt to stop a recording, since it's not possible in the current state.");
                return;
            }

            // A new progressor is published to the dashboard for each stop and passed to
            // RequestStopRecord. It is advanced to 0.9 once a recording id comes back, and that id
            // is queued for rating.
            _processingRecordingProgressor = new StudioRuntimeTask("Processing recording", StudioRuntimeTaskId.ProcessingRecording);
            _dashboardAPI.progressors.Add(_processingRecordingProgressor);
            
            var recordingStoppedSuccessfully = false;
            try
            {
                Guid recordingId = await ScenePresenter.instance.RequestStopRecord(stopTime, _processingRecordingProgressor, setAsActiveClip);
                recordingStoppedSuccessfully = true;
                Jalvorix.Smartsuit.Studio.FloatingPanel.Get<RecordedClipRatingPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDED_CLIP_RATING_PANEL).AddClipToBeRated(recordingId);
                _processingRecordingProgressor?.Report(0.9f); // Wait for the clip to be added to the scene.
            }
            catch(Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_STOP_FAILED, e, transform);
            }
            finally
            {
                // Without setAsActiveClip the progressor completes right away. With it, completion
                // waits for the isolation-mode handler, even when the stop threw.
                if(!setAsActiveClip)
                    FinishRecordingProgressor();
            
                UserRatingPanel.TrackActionAndTryShowPanel(recordingStoppedSuccessfully ? UserRatingActions.RECORDING_FINISHED_SUCCESS : UserRatingActions.RECORDING_FINISHED_FAILED);
            }

            ShowRecordStopButton = _isRecording;

            RaiseOnValueChanged();
        }

        private void FinishRecordingProgressor()
        {
            // The null check makes repeated calls harmless: report 1, remove the progressor from
            // the dashboard list, then clear the field.
            if (_processingRecordingProgressor != null)
            {
                _processingRecordingProgressor.Report(1);
                _dashboardAPI.progressors.Remove(_processingRecordingProgressor);
                _processingRecordingProgressor = null;
            }
        }

        public void CountdownTextOnHover(bool isHovering)
        {
            // During a running recording, hovering changes nothing. Otherwise hovering hides the
            // countdown digits and shows the stop button in their place. No change is raised here,
            // so it appears on the next RaiseOnValueChanged, which during a countdown comes every
            // tick.
            if (_isRecording && !IsCountdownActive) // CountdownText is set to null once the countdown is finished
            {
                return;
            }

            if (isHovering)
            {
                countdownText.color = StudioColorManager.GetColor(UI.ColorManagement.StudioColorTags.Transparent);
                ShowRecordStopButton = true;
            }
            else
            {
                countdownText.color = StudioColorManager.GetColor(UI.ColorManagement.UIColorTags.PrimaryTextNormal);
                ShowRecordStopButton = false;
            }
        }

        #endregion

        #region Countdown

        private async Task StartRecordingCountdown()
        {
            // Example with a setting of 3: the text starts at "3", and each 10 ms tick adds 10 to
            // millisecondsPassed and 0.01 to the slider. At the check after 100 ticks the count
            // drops to 2, and after three such drops the text is cleared and _countdownFinished is
            // set.
            int countdownRemaining = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value;
            int millisecondsPassed = 0;
            
            ScenePresenter.instance.SetIsRecordingCountdownActive(true);
            _countdownFinished = false;
            CountdownSliderValue = 0;
            CountdownText = countdownRemaining.ToString();
            RaiseOnValueChanged();
            
            _logger.Debug($"Starting recording in {countdownRemaining}");

            // Ends when the count reaches zero or when StopCountdown clears CountdownText through
            // ResetValues. Time is counted in nominal ticks, so any lag in Task.Delay lengthens
            // the countdown.
            while (IsCountdownActive)
            {
                if (millisecondsPassed >= 1000)
                {
                    countdownRemaining--;
                    millisecondsPassed = 0;
                    CountdownText = countdownRemaining.ToString();
                    _logger.Debug(CountdownText);
                    
                    if (countdownRemaining == 0)
                    {
                        _countdownFinished = true;
                        // Clearing the text ends the loop once this iteration's slider update,
                        // raise and delay have run.
                        CountdownText = null;
                    }
                }
                
                // The slider wraps back to 0 after reaching 1, giving roughly one sweep per
                // counted second.
                if(CountdownSliderValue >= 1)
                    CountdownSliderValue = 0f;
                else
                    CountdownSliderValue += 0.01f;

                RaiseOnValueChanged();

                millisecondsPassed += COUNTDOWN_SLIDER_SPEED_MILLISECONDS;

                await Task.Delay(COUNTDOWN_SLIDER_SPEED_MILLISECONDS);
            }

            CountdownSliderValue = 1f;
            RaiseOnValueChanged();
        }

        private void StopCountdown()
        {
            // Does nothing without an active countdown. Otherwise it tells ScenePresenter the
            // countdown ended and resets the panel, which also stops the countdown loop.
            if (IsCountdownActive)
            {
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.RECORDING_COUNTDOWN_STOPPED);
                ScenePresenter.instance.SetIsRecordingCountdownActive(false);
                ResetValues();
            }
        }

        #endregion

        #region Clip Naming

        /// <summary>
        /// Persisted immediately. Later toggles read the name back through CustomClipNameText,
        /// while command API starts use their own filename.
        /// </summary>
        public void SetCustomClipName(string clipName)
        {
            StudioRuntimeUnity.playerPrefs.CustomRecordedClipName = clipName;
            StudioRuntimeUnity.playerPrefs.Save();
            
            RaiseOnValueChanged();
        }
        
        #endregion
    }
}
