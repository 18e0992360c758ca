/*
 * Sits between a studio settings view and a shared StudioSettingsOptions store. View requests
 * arrive through the Request methods, which validate or clamp the value, write it to the matching
 * option, save it with SaveStudioSettings and send the accepted value back to the view. Rejected
 * port edits send the stored value back instead, so the view does not keep the rejected entry.
 * Port checks treat the sensor hub port, the command API port and the golem listen port list as
 * one pool of ports that are in use. Golem port list changes also reach the view through list
 * events hooked in the constructor, and port-list edits and resets are reported to the tracking
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Connection;
using Entities.Extensions;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    public class StudioSettingsFloatingPanelPresenter : IStudioSettingsPresenter
    {
        /// <summary>
        /// Countdown bounds in seconds, used by ClampCountdownValue; a countdown outside 0..10 is
        /// pulled to the nearest bound before it is compared and saved.
        /// </summary>
        public const int MIN_COUNTDOWN_SECONDS = 0;

        public const int MAX_COUNTDOWN_SECONDS = 10;

        /// <summary>
        /// UI scale bounds, used by ClampScaleValue; scale is clamped but, unlike countdowns, not
        /// rounded.
        /// </summary>
        public const float MIN_UI_SCALE = 0.5f;

        public const float MAX_UI_SCALE = 1.5f;

        /// <summary>
        /// Shared settings store that every Request method reads and writes; its SaveStudioSettings
        /// call is what persists a change.
        /// </summary>
        private readonly StudioSettingsOptions _studioSettingsOptions;

        /// <summary>
        /// Receives events only for golem port edits and settings resets.
        /// </summary>
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        /// <summary>
        /// Tagged with this class as source context; the four setting-change methods log their
        /// caught exceptions through it.
        /// </summary>
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<StudioSettingsFloatingPanelPresenter>();

        public IStudioSettingsView View { get; }

        /// <summary>
        /// Hooks the add and remove events of the golem port list, so any change to that list
        /// refreshes the view, including changes made outside this presenter.
        /// </summary>
        public StudioSettingsFloatingPanelPresenter(IStudioSettingsView studioSettingsView, StudioSettingsOptions studioSettingsOptions, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            View = studioSettingsView;
            this._studioSettingsOptions = studioSettingsOptions;
            this._mixPanelTrackingManager = mixPanelTrackingManager;
            studioSettingsOptions.sonyGolemListenPorts.onItemAdded += SonyGolemListenPorts_onItemAdded;
            studioSettingsOptions.sonyGolemListenPorts.onItemRemoved += SonyGolemListenPorts_onItemRemoved;
        }

        /// <summary>
        /// Both handlers ignore the changed port in the event argument and send the whole list, so
        /// the view redraws from the full current list.
        /// </summary>
        private void SonyGolemListenPorts_onItemRemoved(object sender, int e)
        {
            View.UpdateGolemPorts(_studioSettingsOptions.sonyGolemListenPorts);
        }

        private void SonyGolemListenPorts_onItemAdded(object sender, int e)
        {
            View.UpdateGolemPorts(_studioSettingsOptions.sonyGolemListenPorts);
        }

        /// <summary>
        /// Pushes the whole options object to the view for a full redraw; nothing is saved.
        /// </summary>
        public void RequestRefreshAllSettings()
        {
            View.UpdateData(_studioSettingsOptions);
        }

        /// <summary>
        /// Handles text settings; null, empty or whitespace input is ignored. An unchanged value
        /// returns before the save. A setting without a case here changes nothing but still reaches
        /// the save call.
        /// </summary>
        public void RequestSettingUpdate(StudioSettingsEnum setting, string newValue)
        {
            if (string.IsNullOrWhiteSpace(newValue))
            {
                return;
            }

            try
            {
                switch (setting)
                {
                    // This guarded label must come before the unguarded one, so an identical key
                    // exits without saving or updating the view.
                    case StudioSettingsEnum.COMMAND_API_KEY when _studioSettingsOptions.commandApiKey.Value == newValue:
                        return;
                    case StudioSettingsEnum.COMMAND_API_KEY:
                        _studioSettingsOptions.commandApiKey.Value = newValue;
                        View.UpdateSetting(setting, newValue);
                        break;
                    case StudioSettingsEnum.MEASUREMENT_METRIC:
                    {
                        // The text is matched against enum descriptions, not enum names; a text
                        // with no match throws, the catch below logs it, and the stored metric
                        // stays as it was.
                        if (EnumExtensions.TryGetEnumFromDescription(newValue, out UiUtilities.MeasurementMetrics enumValue) is false)
                        {
                            throw new InvalidCastException($"{newValue} cannot be cast as {typeof(UiUtilities.MeasurementMetrics)}");
                        }
                        
                        if (_studioSettingsOptions.MeasurementMetric.Value == enumValue)
                        {
                            return;
                        }
                
                        _studioSettingsOptions.MeasurementMetric.Value = enumValue;
                        // The view receives the parsed enum value, not the raw text.
                        View.UpdateSetting(setting, enumValue);
                        break;
                    }
                }
                
                // Reached only after a branch breaks; the early returns skip it.
                _studioSettingsOptions.SaveStudioSettings();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new settings value for {Setting}", setting);
            }
        }

        /// <summary>
        /// Flips the boolean option for the setting, saves, and sends the new state to the view.
        /// For example, with sound on, SOUND_ENABLED sets it to false and the view is sent false. A
        /// setting without a case here changes nothing, still saves, and sends false.
        /// </summary>
        public void RequestSettingToggle(StudioSettingsEnum setting)
        {
            try
            {
                bool newValueToSave = false;
                switch (setting)
                {
                    case StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE:
                        _studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled.Value =
                            !_studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled.Value;
                        newValueToSave = _studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled.Value;
                        break;
                    case StudioSettingsEnum.AMBIENT_OCCLUSION:
                        _studioSettingsOptions.isAmbientOcclusionEnabled.Value = !_studioSettingsOptions.isAmbientOcclusionEnabled.Value;
                        newValueToSave = _studioSettingsOptions.isAmbientOcclusionEnabled.Value;
                        break;
                    case StudioSettingsEnum.MESH_OUTLINE:
                        _studioSettingsOptions.IsMeshOutlineEnabled.Value = !_studioSettingsOptions.IsMeshOutlineEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsMeshOutlineEnabled.Value;
                        break;
                    case StudioSettingsEnum.SOUND_ENABLED:
                        _studioSettingsOptions.isSoundEnabled.Value = !_studioSettingsOptions.isSoundEnabled.Value;
                        newValueToSave = _studioSettingsOptions.isSoundEnabled.Value;
                        break;
                    case StudioSettingsEnum.USER_FEEDBACK_ENABLED:
                        _studioSettingsOptions.IsUserFeedbackEnabled.Value = !_studioSettingsOptions.IsUserFeedbackEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsUserFeedbackEnabled.Value;
                        break;
                    case StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED:
                        _studioSettingsOptions.IsOnboardingContentEnabled.Value = !_studioSettingsOptions.IsOnboardingContentEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsOnboardingContentEnabled.Value;
                        break;
                    case StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES:
                        _studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value = !_studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsSendUDPTriggerMessagesEnabled.Value;
                        break;
                        case StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES:
                        _studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value = !_studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled.Value;
                        break;
                    case StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES:
                        _studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value = !_studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value;
                        newValueToSave = _studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value;
                        break;
                    case StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION:
                        _studioSettingsOptions.ReInitializeCoilProOnCalibration.Value = !_studioSettingsOptions.ReInitializeCoilProOnCalibration.Value;
                        newValueToSave = _studioSettingsOptions.ReInitializeCoilProOnCalibration.Value;
                        break;
                    case StudioSettingsEnum.AUTO_UPDATE_STUDIO:
                        _studioSettingsOptions.AutomaticallyUpdateStudio.Value = !_studioSettingsOptions.AutomaticallyUpdateStudio.Value;
                        newValueToSave = _studioSettingsOptions.AutomaticallyUpdateStudio.Value;
                        break;
                    case StudioSettingsEnum.USE_NEW_LOCOMOTION_SOLVER:
                        _studioSettingsOptions.UseNewLocomotionSolver.Value = !_studioSettingsOptions.UseNewLocomotionSolver.Value;
                        newValueToSave = _studioSettingsOptions.UseNewLocomotionSolver.Value;
                        break;
                }

                // Save runs before the view update, so if saving throws, the error is logged and
                // the view toggle is left as it was, although the option has already flipped in
                // memory.
                _studioSettingsOptions.SaveStudioSettings();
                View.UpdateToggle(setting, newValueToSave);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new settings value for {Setting}", setting);
            }
        }

        /// <summary>
        /// Handles port numbers. Each case tests equality before IsPortAllowed, and the order
        /// matters: the current sensor hub or command API port counts as in use, so resubmitting it
        /// would otherwise show an in-use error. On an unchanged or rejected value the stored port
        /// is sent back so the view field reverts, and nothing is saved.
        /// </summary>
        public void RequestSettingUpdate(StudioSettingsEnum setting, int newValue)
        {
            try
            {
                switch (setting)
                {
                    case StudioSettingsEnum.COMMAND_API_PORT:
                        if (_studioSettingsOptions.commandApiPort.Value == newValue || IsPortAllowed(newValue) == false)
                        {
                            // Example: with the command API port at 9000 and the sensor hub at
                            // 9001, entering 9001 fails IsPortAllowed, which shows the in-use
                            // message, and the field is reset to 9000.
                            View.UpdateSetting(setting, _studioSettingsOptions.commandApiPort.Value);
                            return;
                        }
                
                        _studioSettingsOptions.commandApiPort.Value = newValue;
                        break;
                    case StudioSettingsEnum.SENSOR_HUB_PORT:
                        if (_studioSettingsOptions.sensorHubListenPort.Value == newValue || IsPortAllowed(newValue) == false)
                        {
                            View.UpdateSetting(setting, _studioSettingsOptions.sensorHubListenPort.Value);
                            return;
                        }
                
                        _studioSettingsOptions.sensorHubListenPort.Value = newValue;
                        break;
                    // This port is checked against the range and against the sensor hub, command
                    // API and golem ports, the same pool the other two cases use.
                    case StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT:
                        if (_studioSettingsOptions.UDPTriggerMessagesPort.Value == newValue || IsPortAllowed(newValue) == false)
                        {
                            View.UpdateSetting(setting, _studioSettingsOptions.UDPTriggerMessagesPort.Value);
                            return;
                        }
                
                        _studioSettingsOptions.UDPTriggerMessagesPort.Value = newValue;
                        break;
                }
                
                _studioSettingsOptions.SaveStudioSettings();
                // Reached only for a new, allowed value; the view gets the value just stored.
                View.UpdateSetting(setting, newValue);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new settings value for {Setting}", setting);
            }
        }

        /// <summary>
        /// Handles countdowns and UI scale. The value is clamped first and the equality test
        /// compares the clamped value, so input that clamps to the stored value returns without
        /// saving or updating the view.
        /// </summary>
        public void RequestSettingUpdate(StudioSettingsEnum setting, float newValue)
        {
            try
            {
                switch (setting)
                {
                    case StudioSettingsEnum.CALIBRATION_COUNTDOWN:
                        // Example: 12.4 clamps to 10; 3.6 is inside the range and rounds to 4, so
                        // countdowns are kept in whole seconds.
                        newValue = ClampCountdownValue(newValue);
                
                        if (_studioSettingsOptions.calibrationCountdown.Value == newValue)
                        {
                            return;
                        }
                
                        _studioSettingsOptions.calibrationCountdown.Value = newValue;
                        break;
                    case StudioSettingsEnum.RECORDING_COUNTDOWN:
                        newValue = ClampCountdownValue(newValue);
                
                        if (_studioSettingsOptions.recordingCountdown.Value == newValue)
                        {
                            return;
                        }
                
                        _studioSettingsOptions.recordingCountdown.Value = newValue;
                        break;
                    case StudioSettingsEnum.UI_SCALE:
                        // Example: 0.2 becomes 0.5, while 1.25 stays 1.25.
                        newValue = ClampScaleValue(newValue);
                
                        if (_studioSettingsOptions.userScale.Value == newValue)
                        {
                            return;
                        }
                
                        _studioSettingsOptions.userScale.Value = newValue;
                        break;
                }

                _studioSettingsOptions.SaveStudioSettings();
                // The view receives the clamped value, which may differ from what was entered.
                View.UpdateSetting(setting, newValue);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new settings value for {Setting}", setting);
            }
        }

        /// <summary>
        /// Applies a create, update or delete to the golem listen port list, then saves, reports
        /// the update type for tracking and redraws the port list. There is no try/catch here, so
        /// exceptions, including the one for an unknown type, reach the caller.
        /// </summary>
        public void RequestGolemPortsUpdate(GolemPortUpdatedArgs updateArgs)
        {
            switch (updateArgs.Type)
            {
                case UpdateType.Create:
                    // The search starts at the largest golem port. Example: with golem ports 7000
                    // and 7001 and no other port at 7002, Max gives 7001, which is in use, so 7002
                    // is added. Linq's Max throws on an empty sequence, so this expects at least
                    // one port in the list.
                    var generatedPortValue = GetNextAvailablePortValue(_studioSettingsOptions.sonyGolemListenPorts.Max());
                    _studioSettingsOptions.sonyGolemListenPorts.Add(generatedPortValue);
                    break;
                case UpdateType.Update:
                    // A value already in the golem list is rejected before IsPortAllowed runs, so
                    // no message is shown for it. A value that is out of range or used by the
                    // sensor hub or command API is rejected with a message. Either way the list is
                    // left unchanged.
                    if (_studioSettingsOptions.sonyGolemListenPorts.Contains(updateArgs.NewPortValue) || IsPortAllowed(updateArgs.NewPortValue) == false)
                    {
                        return;
                    }
                    // Replacing at the found index keeps the port's position in the list.
                    // OldPortValue must be in the list: otherwise FindIndex gives -1 and RemoveAt
                    // throws.
                    var currentGolemPortIndex = _studioSettingsOptions.sonyGolemListenPorts.FindIndex(x => x == updateArgs.OldPortValue);
                    _studioSettingsOptions.sonyGolemListenPorts.RemoveAt(currentGolemPortIndex);
                    _studioSettingsOptions.sonyGolemListenPorts.Insert(currentGolemPortIndex, updateArgs.NewPortValue);
                    break;
                case UpdateType.Delete:
                    _studioSettingsOptions.sonyGolemListenPorts.Remove(updateArgs.OldPortValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // The list events may already have refreshed the view; the final call redraws it again
            // from the finished list after saving and tracking.
            _studioSettingsOptions.SaveStudioSettings();
            _mixPanelTrackingManager.TrackMocopiPortChanged(updateArgs.Type);
            View.UpdateGolemPorts(_studioSettingsOptions.sonyGolemListenPorts);
        }

        /// <summary>
        /// Resets every option, records the reset event, then redraws all settings, since any field
        /// may have changed.
        /// </summary>
        public void RequestResetSettings()
        {
            _studioSettingsOptions.ResetAllSettingsToDefault();
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.STUDIO_SETTINGS_RESET);
            View.UpdateData(_studioSettingsOptions);
        }

        public bool AreSettingsDefault()
        {
            return _studioSettingsOptions.AreDefaultSettings();
        }

        /// <summary>
        /// Returns portValue unchanged when it is free. Otherwise it steps up by one, wrapping from
        /// the max port to the min port, until it finds a free port. Free means not the sensor hub
        /// port, the command API port or any golem port. The starting value itself is not
        /// range-checked.
        /// </summary>
        public int GetNextAvailablePortValue(int portValue)
        {
            while (IsPortAlreadyInUse(portValue))
            {
                portValue++;
                if (portValue > NetworkHelper.GetMaxPortValue())
                {
                    portValue = NetworkHelper.GetMinPortValue();
                }
            }

            return portValue;
        }

        /// <summary>
        /// Both checks always run. When a port is both out of range and in use, the later in-use
        /// message replaces the range message. On rejection the message, with a bold tag around the
        /// port, is shown through the view, so calling this has a visible side effect.
        /// </summary>
        public bool IsPortAllowed(int port)
        {
            bool isPortAllowed = true;
            string message = "Value is not allowed";
            
            if (NetworkHelper.IsPortInValidRange(port) is false)
            {
                message = $"Port <b>{port}</b> is not in valid range: {NetworkHelper.GetMinPortValue()}-{NetworkHelper.GetMaxPortValue()}";
                isPortAllowed = false;
            }
            
            if (IsPortAlreadyInUse(port))
            {
                message = $"Port <b>{port}</b> is already in use";
                isPortAllowed = false;
            }
            
            if (isPortAllowed is false)
            {
                View.ShowErrorMessage(message);
            }

            return isPortAllowed;
        }

        /// <summary>
        /// Builds the pool anew on each call from the current options, so it reflects edits made
        /// just before. The two single ports are added without .Value, which relies on their
        /// setting types converting to int.
        /// </summary>
        private bool IsPortAlreadyInUse(int port)
        {
            var currentPorts = new List<int>()
            {
                _studioSettingsOptions.sensorHubListenPort,
                _studioSettingsOptions.commandApiPort
            };
            currentPorts.AddRange(_studioSettingsOptions.sonyGolemListenPorts);
            
            return currentPorts.Contains(port);
        }

        /// <summary>
        /// Clamps first and then rounds, so the result is a whole number from 0 to 10.
        /// </summary>
        private float ClampCountdownValue(float value)
        {
            return Mathf.Round(Mathf.Clamp(value, MIN_COUNTDOWN_SECONDS, MAX_COUNTDOWN_SECONDS));
        }

        /// <summary>
        /// Only clamps; fractional scales such as 0.75 pass through unchanged.
        /// </summary>
        private float ClampScaleValue(float value)
        {
            return Mathf.Clamp(value, MIN_UI_SCALE, MAX_UI_SCALE);
        }
    }
}
