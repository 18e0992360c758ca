/*
 * Holds every studio setting as an observable value with a default constant for each, and converts
 * to and from a plain DTO for persistence. An instance is built either with all defaults or from a
 * loaded DTO. Callers change values through the event variables, can reset all of them through the
 * settings enum, and can check whether anything differs from the defaults. Persisting is handed to
 * the Save action, which the owner must assign before ResetAllSettingsToDefault or
 * SaveStudioSettings runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Utilities;
using UiUtilities = Studio2.Scripts.Utilities.UiUtilities;

namespace Studio2.Scripts.Managers
{
    public class StudioSettingsOptions
    {
        /// <summary>
        /// Each setting is wrapped in an EventVariable created with its default, so listeners can
        /// subscribe to it. The constructors assign the values again explicitly.
        /// </summary>
        public EventVariable<float> userScale { get; } = new(DEFAULT_UI_SCALE);
        public EventVariable<bool> isSoundEnabled { get; } = new(DEFAULT_SOUND_ENABLED);
        public EventVariable<bool> IsUserFeedbackEnabled { get; } = new(DEFAULT_USER_FEEDBACK_ENABLED);
        public EventVariable<bool> IsOnboardingContentEnabled { get; } = new(DEFAULT_ONBOARDING_CONTENT_ENABLED);
        public EventVariable<UiUtilities.MeasurementMetrics> MeasurementMetric { get; } = new(DEFAULT_MEASUREMENT_METRIC);
        public EventVariable<float> calibrationCountdown { get; } = new(DEFAULT_CALIBRATION_COUNTDOWN);
        public EventVariable<float> recordingCountdown { get; } = new(DEFAULT_RECORDING_COUNTDOWN);
        public EventVariable<bool> isEnterIsolationModeAfterRecordingEnabled { get; } = new(DEFAULT_ENTER_ISOLATION_MODE);
        public EventVariable<bool> isAmbientOcclusionEnabled { get; } = new(DEFAULT_AMBIENT_OCCLUSION_ENABLED);
        public EventVariable<bool> IsMeshOutlineEnabled { get; } = new(DEFAULT_MESH_OUTLINE_ENABLED);
        public EventVariable<int> sensorHubListenPort { get; } = new(DEFAULT_SENSOR_HUB_LISTEN_PORT);
        /// <summary>
        /// This is the only list-valued setting. It starts empty here and gets its default port
        /// from the constructors, from InitializeDefaultValues or from a reset.
        /// </summary>
        public EventList<int> sonyGolemListenPorts { get; } = new();
        public EventVariable<int> commandApiPort { get; } = new(DEFAULT_COMMAND_API_PORT);
        public EventVariable<string> commandApiKey { get; } = new(DEFAULT_COMMAND_API_KEY);
        public EventVariable<bool> IsSendUDPTriggerMessagesEnabled { get; } = new(DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED);
        public EventVariable<bool> IsReceiveUDPTriggerMessagesEnabled { get; } = new(DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED);
        public EventVariable<int> UDPTriggerMessagesPort { get; } = new(DEFAULT_UDP_TRIGGER_MESSAGES_PORT);
        public EventVariable<bool> IsAutoPairConnectedDevicesEnabled { get; } = new(DEFAULT_AUTO_PAIR_CONNECTED_DEVICES);
        public EventVariable<bool> ReInitializeCoilProOnCalibration { get; } = new(DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION);
        public EventVariable<bool> AutomaticallyUpdateStudio { get; } = new(DEFAULT_AUTOMATICALLY_UPDATE_STUDIO);
        public EventVariable<bool> UseNewLocomotionSolver { get; } = new(DEFAULT_USE_NEW_LOCOMOTION_SOLVER);
        /// <summary>
        /// These defaults are shared with the StudioSettingsOptionsDTO initializers,
        /// ResetSettingToDefault and AreDefaultSettings, so changing one changes what all three
        /// treat as default.
        /// </summary>
        public const float DEFAULT_UI_SCALE = 1;
        public const float DEFAULT_CALIBRATION_COUNTDOWN = 3;
        public const float DEFAULT_RECORDING_COUNTDOWN = 0;
        public const bool DEFAULT_ENTER_ISOLATION_MODE = true;
        public const bool DEFAULT_SOUND_ENABLED = true;
        public const bool DEFAULT_AMBIENT_OCCLUSION_ENABLED = true;
        public const bool DEFAULT_MESH_OUTLINE_ENABLED = true;
        public const bool DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED = false;
        public const bool DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED = false;
        public const bool DEFAULT_USER_FEEDBACK_ENABLED = true;
        public const bool DEFAULT_ONBOARDING_CONTENT_ENABLED = true;
        public const bool DEFAULT_AUTO_PAIR_CONNECTED_DEVICES = true;
        public const bool DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION = true;
        public const bool DEFAULT_AUTOMATICALLY_UPDATE_STUDIO = false;
        public const bool DEFAULT_USE_NEW_LOCOMOTION_SOLVER = true;

        public const int DEFAULT_SENSOR_HUB_LISTEN_PORT = 14041;
        public const int DEFAULT_COMMAND_API_PORT = 14053;
        public const string DEFAULT_COMMAND_API_KEY = "1234";
        public const int DEFAULT_GOLEM_RECEIVER_PORT = 12351;
        public const int DEFAULT_UDP_TRIGGER_MESSAGES_PORT = 14047;
        public const UiUtilities.MeasurementMetrics DEFAULT_MEASUREMENT_METRIC = UiUtilities.MeasurementMetrics.METRIC;

        /// <summary>
        /// The owner supplies this persistence hook. It is invoked directly without a null check,
        /// so calling ResetAllSettingsToDefault or SaveStudioSettings before it is assigned throws
        /// NullReferenceException.
        /// </summary>
        public Action Save;
        
        /// <summary>
        /// Default construction gives every setting its constant and clears the golem port list
        /// before adding the single default port, so the list holds exactly one entry.
        /// </summary>
        public StudioSettingsOptions()
        {
            userScale.Value = DEFAULT_UI_SCALE;
            isSoundEnabled.Value = DEFAULT_SOUND_ENABLED;
            IsUserFeedbackEnabled.Value = DEFAULT_USER_FEEDBACK_ENABLED;
            IsOnboardingContentEnabled.Value = DEFAULT_ONBOARDING_CONTENT_ENABLED;
            MeasurementMetric.Value = DEFAULT_MEASUREMENT_METRIC;
            AutomaticallyUpdateStudio.Value = DEFAULT_AUTOMATICALLY_UPDATE_STUDIO;
            UseNewLocomotionSolver.Value = DEFAULT_USE_NEW_LOCOMOTION_SOLVER;
            calibrationCountdown.Value = DEFAULT_CALIBRATION_COUNTDOWN;
            recordingCountdown.Value = DEFAULT_RECORDING_COUNTDOWN;
            isEnterIsolationModeAfterRecordingEnabled.Value = DEFAULT_ENTER_ISOLATION_MODE;
            isAmbientOcclusionEnabled.Value = DEFAULT_AMBIENT_OCCLUSION_ENABLED;
            IsMeshOutlineEnabled.Value = DEFAULT_MESH_OUTLINE_ENABLED;
            sonyGolemListenPorts.Clear();
            sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
            IsAutoPairConnectedDevicesEnabled.Value = DEFAULT_AUTO_PAIR_CONNECTED_DEVICES;
            ReInitializeCoilProOnCalibration.Value = DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION;
            sensorHubListenPort.Value = DEFAULT_SENSOR_HUB_LISTEN_PORT;
            commandApiPort.Value = DEFAULT_COMMAND_API_PORT;
            commandApiKey.Value = DEFAULT_COMMAND_API_KEY;
            IsSendUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED;
            IsReceiveUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED;
            UDPTriggerMessagesPort.Value = DEFAULT_UDP_TRIGGER_MESSAGES_PORT;
        }

        /// <summary>
        /// Rebuilds the live settings from a loaded DTO, field by field. The port list is copied
        /// element by element into the EventList rather than sharing the DTO's list. An empty list
        /// in the DTO stays empty here until InitializeDefaultValues fills it.
        /// </summary>
        public StudioSettingsOptions(StudioSettingsOptionsDTO studioSettingsOptionsDto)
        {
            userScale.Value = studioSettingsOptionsDto.userScale;
            isSoundEnabled.Value = studioSettingsOptionsDto.isSoundEnabled;
            IsUserFeedbackEnabled.Value = studioSettingsOptionsDto.IsUserFeedbackEnabled;
            IsOnboardingContentEnabled.Value = studioSettingsOptionsDto.IsOnboardingContentEnabled;
            MeasurementMetric.Value = studioSettingsOptionsDto.MeasurementMetric;
            AutomaticallyUpdateStudio.Value = studioSettingsOptionsDto.AutomaticallyUpdateStudio;
            UseNewLocomotionSolver.Value = studioSettingsOptionsDto.UseNewLocomotionSolver;
            calibrationCountdown.Value = studioSettingsOptionsDto.calibrationCountdown;
            recordingCountdown.Value = studioSettingsOptionsDto.recordingCountdown;
            isEnterIsolationModeAfterRecordingEnabled.Value = studioSettingsOptionsDto.isEnterIsolationModeAfterRecordingEnabled;
            isAmbientOcclusionEnabled.Value = studioSettingsOptionsDto.isAmbientOcclusionEnabled;
            IsMeshOutlineEnabled.Value = studioSettingsOptionsDto.IsMeshOutlineEnabled;
            IsAutoPairConnectedDevicesEnabled.Value = studioSettingsOptionsDto.IsAutoPairConnectedDevicesEnabled;
            ReInitializeCoilProOnCalibration.Value = studioSettingsOptionsDto.ReInitializeCoilProOnCalibration;
            sensorHubListenPort.Value = studioSettingsOptionsDto.sensorHubListenPort;
            sonyGolemListenPorts.Clear();
            sonyGolemListenPorts.AddRange(studioSettingsOptionsDto.sonyGolemListenPorts);
            commandApiPort.Value = studioSettingsOptionsDto.commandApiPort;
            commandApiKey.Value = studioSettingsOptionsDto.commandApiKey;
            IsSendUDPTriggerMessagesEnabled.Value = studioSettingsOptionsDto.IsSendUDPTriggerMessagesEnabled;
            IsReceiveUDPTriggerMessagesEnabled.Value = studioSettingsOptionsDto.IsReceiveUDPTriggerMessagesEnabled;
            UDPTriggerMessagesPort.Value = studioSettingsOptionsDto.UDPTriggerMessagesPort;
        }

        /// <summary>
        /// Repairs the one setting that can be empty after loading: if no golem listen port is
        /// stored, the default port is added. A non-empty list is left untouched, even one without
        /// the default port. For example, a DTO with an empty sonyGolemListenPorts ends up as
        /// [12351] after this call.
        /// </summary>
        public void InitializeDefaultValues()
        {
            if (sonyGolemListenPorts.Count == 0)
                sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
        }

        /// <summary>
        /// Resets through the settings enum rather than field by field. A setting only reverts if
        /// StudioSettingsEnum has a member for it and ResetSettingToDefault handles that member.
        /// Save runs once after all values are reset, not once per setting.
        /// </summary>
        public void ResetAllSettingsToDefault()
        {
            // Enum.GetValues returns the members ordered by their underlying values, so settings
            // are reset in that order.
            foreach (StudioSettingsEnum setting in Enum.GetValues(typeof(StudioSettingsEnum)))
            {
                ResetSettingToDefault(setting);
            }

            Save();
        }

        /// <summary>
        /// Maps one enum member to its property and default. A new enum member needs a case here
        /// too. An unhandled member reaches the default branch and throws, which stops
        /// ResetAllSettingsToDefault partway: settings earlier in the enum stay reset, later ones
        /// keep their values, and Save is skipped.
        /// </summary>
        private void ResetSettingToDefault(StudioSettingsEnum setting)
        {
            switch (setting)
            {
                case StudioSettingsEnum.UI_SCALE:
                    userScale.Value = DEFAULT_UI_SCALE;
                    break;
                case StudioSettingsEnum.CALIBRATION_COUNTDOWN:
                    calibrationCountdown.Value = DEFAULT_CALIBRATION_COUNTDOWN;
                    break;
                case StudioSettingsEnum.RECORDING_COUNTDOWN:
                    recordingCountdown.Value = DEFAULT_RECORDING_COUNTDOWN;
                    break;
                case StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE:
                    isEnterIsolationModeAfterRecordingEnabled.Value = DEFAULT_ENTER_ISOLATION_MODE;
                    break;
                case StudioSettingsEnum.COMMAND_API_KEY:
                    commandApiKey.Value = DEFAULT_COMMAND_API_KEY;
                    break;
                case StudioSettingsEnum.COMMAND_API_PORT:
                    commandApiPort.Value = DEFAULT_COMMAND_API_PORT;
                    break;
                case StudioSettingsEnum.SENSOR_HUB_PORT:
                    sensorHubListenPort.Value = DEFAULT_SENSOR_HUB_LISTEN_PORT;
                    break;
                case StudioSettingsEnum.AMBIENT_OCCLUSION:
                    isAmbientOcclusionEnabled.Value = DEFAULT_AMBIENT_OCCLUSION_ENABLED;
                    break;
                case StudioSettingsEnum.MESH_OUTLINE:
                    IsMeshOutlineEnabled.Value = DEFAULT_MESH_OUTLINE_ENABLED;
                    break;
                case StudioSettingsEnum.SOUND_ENABLED:
                    isSoundEnabled.Value = DEFAULT_SOUND_ENABLED;
                    break;
                case StudioSettingsEnum.USER_FEEDBACK_ENABLED:
                    IsUserFeedbackEnabled.Value = DEFAULT_USER_FEEDBACK_ENABLED;
                    break;
                case StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED:
                    IsOnboardingContentEnabled.Value = DEFAULT_ONBOARDING_CONTENT_ENABLED;
                    break;
                case StudioSettingsEnum.MEASUREMENT_METRIC:
                    MeasurementMetric.Value = DEFAULT_MEASUREMENT_METRIC;
                    break;
                // Clearing first leaves exactly one entry, the default port.
                case StudioSettingsEnum.SONY_GOLEM_LISTEN_PORTS:
                    sonyGolemListenPorts.Clear();
                    sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
                    break;
                case StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES:
                    IsSendUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED;
                    break;
                case StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES:
                    IsReceiveUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED;
                    break;
                case StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT:
                    UDPTriggerMessagesPort.Value = DEFAULT_UDP_TRIGGER_MESSAGES_PORT;
                    break;
                case StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES:
                    IsAutoPairConnectedDevicesEnabled.Value = DEFAULT_AUTO_PAIR_CONNECTED_DEVICES;
                    break;
                case StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION:
                    ReInitializeCoilProOnCalibration.Value = DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION;
                    break;
                case StudioSettingsEnum.AUTO_UPDATE_STUDIO:
                    AutomaticallyUpdateStudio.Value = DEFAULT_AUTOMATICALLY_UPDATE_STUDIO;
                    break;
                case StudioSettingsEnum.USE_NEW_LOCOMOTION_SOLVER:
                    UseNewLocomotionSolver.Value = DEFAULT_USE_NEW_LOCOMOTION_SOLVER;
                    break;
                default:
                    throw new Exception($"Studio setting {setting} does not exist");
            }
        }

        /// <summary>
        /// Returns true only when each compared setting equals its default constant exactly. Float
        /// equality is exact for the scale and the countdowns, so a scale of 1.0001 counts as
        /// changed. The golem port list must hold exactly one entry, and that entry must be the
        /// default: [12351] passes, while [12351, 12352] or [14041] fail.
        /// </summary>
        public bool AreDefaultSettings()
        {
            if (userScale == DEFAULT_UI_SCALE &&
                isSoundEnabled == DEFAULT_SOUND_ENABLED &&
                IsUserFeedbackEnabled == DEFAULT_USER_FEEDBACK_ENABLED &&
                IsOnboardingContentEnabled == DEFAULT_ONBOARDING_CONTENT_ENABLED &&
                MeasurementMetric == DEFAULT_MEASUREMENT_METRIC &&
                calibrationCountdown == DEFAULT_CALIBRATION_COUNTDOWN && 
                recordingCountdown == DEFAULT_RECORDING_COUNTDOWN &&
                isEnterIsolationModeAfterRecordingEnabled == DEFAULT_ENTER_ISOLATION_MODE &&
                isAmbientOcclusionEnabled == DEFAULT_AMBIENT_OCCLUSION_ENABLED &&
                IsMeshOutlineEnabled == DEFAULT_MESH_OUTLINE_ENABLED &&
                sensorHubListenPort == DEFAULT_SENSOR_HUB_LISTEN_PORT &&
                commandApiPort == DEFAULT_COMMAND_API_PORT &&
                commandApiKey == DEFAULT_COMMAND_API_KEY &&
                sonyGolemListenPorts.Count() == 1 &&
                sonyGolemListenPorts.Contains(DEFAULT_GOLEM_RECEIVER_PORT) &&
                IsReceiveUDPTriggerMessagesEnabled == DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED &&
                IsSendUDPTriggerMessagesEnabled == DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED &&
                UDPTriggerMessagesPort == DEFAULT_UDP_TRIGGER_MESSAGES_PORT &&
                IsAutoPairConnectedDevicesEnabled == DEFAULT_AUTO_PAIR_CONNECTED_DEVICES &&
                ReInitializeCoilProOnCalibration == DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION &&
                AutomaticallyUpdateStudio == DEFAULT_AUTOMATICALLY_UPDATE_STUDIO &&
                UseNewLocomotionSolver == DEFAULT_USE_NEW_LOCOMOTION_SOLVER
               )
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Persists the current values through the owner-supplied Save action and adds no
        /// validation or DTO conversion of its own.
        /// </summary>
        public void SaveStudioSettings()
        {
            Save();
        }
    }
}
