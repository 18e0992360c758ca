/*
 * Settings panel view that works with a presenter. Awake creates the presenter over the persisted
 * settings options and asks it to refresh, and UpdateData then copies every stored value into this
 * view's properties, which have private setters. User actions, meaning text fields, toggles, the
 * metric dropdown and the three scale shortcuts, do not change those properties directly. Each
 * action sends a RequestSettingUpdate or RequestSettingToggle to the presenter. The UpdateSetting
 * and UpdateToggle overloads are where new values land: they set the property, record a tracking
 * event and raise the change event. The UDP trigger toggles are also gated by the selected team's
 * entitlements, which are re-read whenever those entitlements change.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommandView;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Utilities;
using static Studio2.Scripts.Utilities.UiUtilities;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    public class StudioSettingsFloatingPanelView : PopupFloatingPanelSerializedProperty, IStudioSettingsView
    {
        
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.STUDIO_SETTINGS_PANEL;

        private const float UI_SCALE_STEP = 0.05f;//1.0f in ui scale is 100%, so this is 5% per step

        [SerializeField] private SonyGolemPortsManager _sonyGolemInputPortsManager;
        
        [SerializeField] private GenericDropdownField _selectedMetricDropdown;
        /// <summary>
        /// Built once from the MeasurementMetrics enum values and reused every time the dropdown
        /// opens.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _selectedMetricOptions = UiUtilities.GetDropdownOptions<MeasurementMetrics>();
        private MeasurementMetrics _selectedMeasurementMetric;
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new();
        
        /// <summary>
        /// Stored toggle values as the settings report them; these two fields are shown only
        /// through properties that also require the entitlement, so the stored choice survives
        /// losing the entitlement.
        /// </summary>
        private bool _isSendUDPTriggerMessagesEnabled = false;
        private bool _isReceiveUDPTriggerMessagesEnabled = false;
        
        
        #region IView

        public IStudioSettingsPresenter Presenter { get; private set; }

        #endregion

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialFlowManager;

        private ShortcutsManager shortcutsManager => StudioRuntimeUnity.shortcutsManager;
        
        protected override void Awake()
        {
            base.Awake();

            // The presenter must exist before any handler below can fire, because every handler
            // forwards to it; the refresh call then fills the view's state through UpdateData.
            Presenter = new StudioSettingsFloatingPanelPresenter(this, StudioRuntimeUnity.playerPrefs.studioSettingsOptions, _mixPanelTrackingManager);
            Presenter.RequestRefreshAllSettings();

            _commercialFlowManager.onSelectedTeamEntitlementsChanged += CommercialFlowManager_onSelectedTeamEntitlementsChanged;
            // An initial read, so AccessUDPTriggerMessages is correct before any entitlement
            // change event arrives.
            SetCommercialManagerValues();
            
            _sonyGolemInputPortsManager.onEntryUpdate += SonyGolemInputPortsManager_onEntryUpdate;
            _selectedMetricDropdown.onDropdownOpenRequest += _selectedMetricDropdown_onDropdownOpenRequest;
            _selectedMetricDropdown.onDropdownOptionSelected += _selectedMetricDropdown_onDropdownOptionSelected;
            
            // These shortcuts are tied to the panel's lifetime rather than to a scene, and stay
            // active while the panel is closed; OnDestroy releases them.
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("increase-resolution-scale", IncreaseScale));
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("decrease-resolution-scale", DecreaseScale));
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("reset-resolution-scale", ResetScale));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _commercialFlowManager.onSelectedTeamEntitlementsChanged -= CommercialFlowManager_onSelectedTeamEntitlementsChanged;
            
            _sonyGolemInputPortsManager.onEntryUpdate -= SonyGolemInputPortsManager_onEntryUpdate;
            _selectedMetricDropdown.onDropdownOpenRequest -= _selectedMetricDropdown_onDropdownOpenRequest;
            _selectedMetricDropdown.onDropdownOptionSelected -= _selectedMetricDropdown_onDropdownOptionSelected;
            shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.STUDIO_SETTINGS_OPENED);
            // Raising on open lets listeners re-read values that have no change event here, such
            // as CanResetOnboardingValues, which reads player prefs directly.
            RaiseOnValueChanged();
        }

        private void SonyGolemInputPortsManager_onEntryUpdate(object sender, GolemPortUpdatedArgs golemPortUpdatedArgs)
        {
            Presenter.RequestGolemPortsUpdate(golemPortUpdatedArgs);
        }

        private void _selectedMetricDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // The dropdown is re-initialized on each open, so its shown label is the current
            // metric's text rather than whatever was showing when it last closed.
            _selectedMetricDropdown.InitializeDropdown(_selectedMetricOptions, SelectedMetricText, "");
        }

        private void _selectedMetricDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption option)
        {
            // Only the option's Name string is sent; the local metric changes only when the Enum
            // overload of UpdateSetting later receives MEASUREMENT_METRIC.
            Presenter.RequestSettingUpdate(StudioSettingsEnum.MEASUREMENT_METRIC, option.Name);
        }

        private void CommercialFlowManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements entitlements)
        {
            SetCommercialManagerValues();
        }

        private void SetCommercialManagerValues()
        {
            // When the entitlement is false, both UDP properties report false even if the stored
            // toggles are on.
            AccessUDPTriggerMessages = _commercialFlowManager.GetSelectedTeamEntitlementsOrDefault().AccessRecordingTriggerMessages;
            RaiseOnValueChanged();
        }
        
        #region IStudioSettingsView

        /// <summary>
        /// Ports are turned into strings for text fields, and AutomaticallyUpdateStudio is read
        /// directly rather than through Value. UpdateGolemPorts raises its own change event, and
        /// one more is raised after all fields are copied.
        /// </summary>
        public void UpdateData(StudioSettingsOptions settings)
        {
            UIScale = settings.userScale.Value;
            CommandListeningPort = settings.commandApiPort.Value.ToString();
            CommandApiKey = settings.commandApiKey.Value;
            IsAutoPairConnectedDevicesEnabled = settings.IsAutoPairConnectedDevicesEnabled.Value;
            ReInitializeCoilProOnCalibration = settings.ReInitializeCoilProOnCalibration.Value;
            SensorhubListenPort = settings.sensorHubListenPort.Value.ToString();
            CalibrationCountdown = settings.calibrationCountdown.Value;
            RecordingCountdown = settings.recordingCountdown.Value;
            IsEnterIsolationModeAfterRecordingEnabled = settings.isEnterIsolationModeAfterRecordingEnabled.Value;
            IsUseNewLocomotionSolverEnabled = settings.UseNewLocomotionSolver.Value;
            IsAmbientOcclusionEnabled = settings.isAmbientOcclusionEnabled.Value;
            IsMeshOutlineEnabled = settings.IsMeshOutlineEnabled.Value;
            _selectedMeasurementMetric = settings.MeasurementMetric.Value;
            IsUserFeedbackEnabled = settings.IsUserFeedbackEnabled.Value;
            IsStudioAutoUpdateEnabled = settings.AutomaticallyUpdateStudio;
            IsOnboardingContentEnabled = settings.IsOnboardingContentEnabled.Value;
            UDPTriggerMessagesPort = settings.UDPTriggerMessagesPort.Value.ToString();
            _isSendUDPTriggerMessagesEnabled = settings.IsSendUDPTriggerMessagesEnabled.Value;
            _isReceiveUDPTriggerMessagesEnabled = settings.IsReceiveUDPTriggerMessagesEnabled.Value;
            UpdateGolemPorts(settings.sonyGolemListenPorts);
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// True once any setting differs from its default, as judged by the presenter.
        /// </summary>
        public bool AreSettingsChanged => !Presenter.AreSettingsDefault();
        
        public int CurrentSelectedTabInt => (int)_currentSelectedTab;
        private StudioSettingsTabs _currentSelectedTab;
        public bool IsGeneralTabActive => _currentSelectedTab == StudioSettingsTabs.GENERAL;
        public bool IsSceneTabActive => _currentSelectedTab == StudioSettingsTabs.SCENE;
        public bool IsDevicesTabActive => _currentSelectedTab == StudioSettingsTabs.DEVICES;
        public bool IsAPITabActive => _currentSelectedTab == StudioSettingsTabs.API;
            

        /// <summary>
        /// The tab is set before the panel opens, so the panel opens already showing that tab.
        /// </summary>
        public void OpenPanelOnTab(StudioSettingsTabs tab)
        {
            SetSelectedTab(tab);
            OpenFloatingPanel();
        }

        public void ShowErrorMessage(string ErrorMessage)
        {
            NotificationSystem.Log(ErrorMessage, NotificationType.ERROR);
        }

        public void UpdateGolemPorts(List<int> ports)
        {
            _sonyGolemInputPortsManager.SetGolemPorts(ports);
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Only the three port settings are handled here; any other setting throws
        /// ArgumentOutOfRangeException before anything is tracked or raised. For example,
        /// COMMAND_API_PORT with 9000 stores "9000" for the text field.
        /// </summary>
        public void UpdateSetting(StudioSettingsEnum setting, int newValue)
        {
            switch (setting)
            {
                case StudioSettingsEnum.COMMAND_API_PORT:
                    CommandListeningPort = newValue.ToString();
                    break;
                
                case StudioSettingsEnum.SENSOR_HUB_PORT:
                    SensorhubListenPort = newValue.ToString();
                    break;
                
                case StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT:
                    UDPTriggerMessagesPort = newValue.ToString();
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
            }
            
            _mixPanelTrackingManager.TrackSettingChanged(setting, newValue.ToString());
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Unlike the int overload, a setting with no case here is not rejected: it changes no
        /// state but is still tracked and raised.
        /// </summary>
        public void UpdateSetting(StudioSettingsEnum setting, float newValue)
        {
            switch (setting)
            {
                case StudioSettingsEnum.CALIBRATION_COUNTDOWN:
                    CalibrationCountdown = newValue;
                    break;
                
                case StudioSettingsEnum.RECORDING_COUNTDOWN:
                    RecordingCountdown = newValue;
                    break;
                
                case StudioSettingsEnum.UI_SCALE:
                    UIScale = newValue;
                    break;
            }
            
            _mixPanelTrackingManager.TrackSettingChanged(setting, newValue.ToString());
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Settings with no case here, SOUND_ENABLED among them, change no view state, but they are
        /// still tracked as "on" or "off" and still raise the change event.
        /// </summary>
        public void UpdateToggle(StudioSettingsEnum setting, bool newValue)
        {
            switch (setting)
            {
                case StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE:
                    IsEnterIsolationModeAfterRecordingEnabled = newValue;
                    break;
                
                case StudioSettingsEnum.AMBIENT_OCCLUSION:
                    IsAmbientOcclusionEnabled = newValue;
                    break;
                
                case StudioSettingsEnum.MESH_OUTLINE:
                    IsMeshOutlineEnabled = newValue;
                    break;

                case StudioSettingsEnum.USER_FEEDBACK_ENABLED:
                    IsUserFeedbackEnabled = newValue;
                    break;

                case StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED:
                    IsOnboardingContentEnabled = newValue;
                    break;

                case StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES:
                    // Only the raw field changes; the value shown still depends on
                    // AccessUDPTriggerMessages.
                    _isSendUDPTriggerMessagesEnabled = newValue;
                    break;

                case StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES:
                    _isReceiveUDPTriggerMessagesEnabled = newValue;
                    break;
                
                case StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES:
                    IsAutoPairConnectedDevicesEnabled = newValue;
                    break;
                
                case StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION:
                    ReInitializeCoilProOnCalibration = newValue;
                    break;
                
                case StudioSettingsEnum.AUTO_UPDATE_STUDIO:
                    IsStudioAutoUpdateEnabled = newValue;
                    break;
                
                case StudioSettingsEnum.USE_NEW_LOCOMOTION_SOLVER:
                    IsUseNewLocomotionSolverEnabled = newValue;
                    break;
            }
            
            _mixPanelTrackingManager.TrackSettingChanged(setting, newValue ? "on" : "off");

            RaiseOnValueChanged();
        }

        public void UpdateSetting(StudioSettingsEnum setting, string newValue)
        {
            if(setting == StudioSettingsEnum.COMMAND_API_KEY)
            {
                CommandApiKey = newValue;
            }
            
            // The API key's value is never tracked, only the word "changed"; for other settings
            // the raw string is sent.
            _mixPanelTrackingManager.TrackSettingChanged(setting, setting == StudioSettingsEnum.COMMAND_API_KEY ? "changed" : newValue);

            RaiseOnValueChanged();
        }

        public void UpdateSetting(StudioSettingsEnum setting, Enum newValue)
        {
            switch (setting)
            {
                case StudioSettingsEnum.MEASUREMENT_METRIC:
                    // The cast throws InvalidCastException if newValue belongs to any enum other
                    // than MeasurementMetrics.
                    _selectedMeasurementMetric = (MeasurementMetrics)newValue;
                    break;
            }
            
            _mixPanelTrackingManager.TrackSettingChanged(setting, MixpanelPropertiesBuilder.ToMixpanelFormat(newValue));

            RaiseOnValueChanged();
        }

        public void SetSelectedTab(StudioSettingsTabs newTab)
        {
            _currentSelectedTab = newTab;
            RaiseOnValueChanged();
        }

        public float CalibrationCountdown { get; private set; }
        /// <summary>
        /// F0 rounds to a whole number, so a countdown of 3.6 displays as "4".
        /// </summary>
        public string CalibrationCountdownText => CalibrationCountdown.ToString("F0");
        

        /// <summary>
        /// Both countdown sliders share this fixed 0–10 range.
        /// </summary>
        public float CountdownMinValue => 0f;
        
        public float CountdownMaxValue => 10f;
        
        public float RecordingCountdown { get; private set; }
        public string RecordingCountdownText => RecordingCountdown.ToString("F0");

        public void SetCalibrationCountdownText(string text)
        {
            // int.Parse throws FormatException on empty or non-integer text, so "3.5" throws
            // rather than rounding; a parsed value is widened to float.
            SetCalibrationCountdownValue(int.Parse(text));
        }
        
        public void SetCalibrationCountdownValue(float val)
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.CALIBRATION_COUNTDOWN, val);
        }

        public void SetRecordingCountdownText(string text)
        {
            SetRecordingCountdownValue(int.Parse(text));
        }
        
        public void SetRecordingCountdownValue(float val)
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.RECORDING_COUNTDOWN, val);
        }
        
        public bool IsEnterIsolationModeAfterRecordingEnabled { get; private set; }
        public bool IsUseNewLocomotionSolverEnabled { get; private set; }

        public float UIScaleMinValue => 0.5f;

        public float UIScaleMaxValue => 1.5f;

        public float UIScale { get; private set; }
        /// <summary>
        /// Converts the scale to a percentage, so 1.05 displays as "105" and 0.5 as "50".
        /// </summary>
        public string UIScaleText => (UIScale * 100).ToString("F0");

        public void SetUIScaleText(string text)
        {
            // This is the inverse of UIScaleText: "120" becomes a requested scale of 1.2.
            // float.Parse uses the current culture and throws on text it cannot parse.
            SetUIScaleViewValue(float.Parse(text) / 100);
        }

        public void SetUIScaleViewValue(float val)
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.UI_SCALE, val);
        }

        public void IncreaseScale()
        {
            // Steps from the current scale, so 1.0 requests 1.05. Repeated float steps can drift
            // slightly, for example to 1.0500001, but UIScaleText still shows "105".
            Presenter.RequestSettingUpdate(StudioSettingsEnum.UI_SCALE, UIScale + UI_SCALE_STEP);
        }

        public void DecreaseScale()
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.UI_SCALE, UIScale - UI_SCALE_STEP);
        }

        public void ResetScale()
        {
            // 1f is 100%, whatever the current scale.
            Presenter.RequestSettingUpdate(StudioSettingsEnum.UI_SCALE, 1f);
        }
        
        public bool IsAmbientOcclusionEnabled { get; private set; }
        public bool IsMeshOutlineEnabled { get; private set; }
        
        public string SelectedMetricText => _selectedMeasurementMetric.GetDescription();
        public bool IsUserFeedbackEnabled { get; private set; }
        
        public bool IsStudioAutoUpdateEnabled { get; private set; }

        public bool IsOnboardingContentEnabled { get; private set; }
        
        /// <summary>
        /// Evaluated live from player prefs on every read, with no cached copy.
        /// </summary>
        public bool CanResetOnboardingValues => StudioRuntimeUnity.playerPrefs.IsAnyOnboardingValueSet;

        public void ToggleAmbientOcclusionValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.AMBIENT_OCCLUSION);
        }

        public void ToggleMeshOutlineValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.MESH_OUTLINE);
        }

        public void ToggleEnterIsolationModeValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE);
        }

        public void ToggleUseNewLocomotionSolverValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.USE_NEW_LOCOMOTION_SOLVER);
        }

        public void ToggleSound()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.SOUND_ENABLED);
        }

        public void ToggleUserFeedback()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.USER_FEEDBACK_ENABLED);
        }

        public void ToggleShowOnboardingContent()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED);
        }

        public bool IsAutoPairConnectedDevicesEnabled { get; private set; }
        
        public void ToggleAutoPairConnectedDevices()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES);
        }

        public bool ReInitializeCoilProOnCalibration { get; private set; }
        
        public void ToggleReinitializeCoilProOnCalibration()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION);
        }

        public void ToggleAutoUpdateStudio()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.AUTO_UPDATE_STUDIO);
        }

        public void ResetOnboardingValues()
        {
            // Player prefs are cleared directly rather than through the presenter, and the change
            // is then raised so CanResetOnboardingValues is re-read.
            StudioRuntimeUnity.playerPrefs.ResetOnboardingValues();
            RaiseOnValueChanged();
        }

        public string SensorhubListenPort { get; private set; }

        public void SetStudioListeningPortViewValue(string val)
        {
            // Requests the sensor hub port; int.Parse throws on text that is not an integer, so
            // the request is never sent for such input.
            Presenter.RequestSettingUpdate(StudioSettingsEnum.SENSOR_HUB_PORT, int.Parse(val));
        }
        
        public string CommandListeningPort { get; private set; }
        public string CommandApiKey { get; private set; }
        public bool AccessUDPTriggerMessages { get; private set; }
        /// <summary>
        /// For example, a stored value of true with no entitlement reads false here; restoring the
        /// entitlement shows true again without touching the stored setting.
        /// </summary>
        public bool IsSendUDPTriggerMessagesEnabled => _isSendUDPTriggerMessagesEnabled && AccessUDPTriggerMessages;
        public bool IsReceiveUDPTriggerMessagesEnabled => _isReceiveUDPTriggerMessagesEnabled && AccessUDPTriggerMessages;
        public string UDPTriggerMessagesPort { get; private set; }

        public void SetCommandListeningPortViewValue(string val)
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.COMMAND_API_PORT, int.Parse(val));
        }
        
        public void SetCommandApiKey(string val)
        {
            Presenter.RequestSettingUpdate(StudioSettingsEnum.COMMAND_API_KEY, val);
        }

        public void SetUDPTriggerMessagesPort(string port)
        {
            // As with the other port setters, the text must parse as an int, or FormatException is
            // thrown before the presenter is reached.
            Presenter.RequestSettingUpdate(StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT, int.Parse(port));
        }

        public void ToggleSendUDPTriggerMessagesValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES);
        }

        public void ToggleReceiveUDPTriggerMessagesValue()
        {
            Presenter.RequestSettingToggle(StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES);
        }

        public void ResetAllSettingsToDefault()
        {
            Presenter.RequestResetSettings();
            // Raised right after the reset request so listeners re-read values such as
            // AreSettingsChanged.
            RaiseOnValueChanged();
        }

        #endregion
    }
}
