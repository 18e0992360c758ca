/*
 * A plain snapshot of the studio settings, used to persist and reload them. UpdateDto copies the
 * live StudioSettingsOptions values into it, and the StudioSettingsOptions constructor that takes
 * a DTO reads them back. A newly constructed DTO starts with the default constants from
 * StudioSettingsOptions for its initialized properties.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Holds only plain values and a list of ints, with no event wrappers.
    /// </summary>
    [System.Serializable]
    public class StudioSettingsOptionsDTO
    {
        public float userScale { get; set; } = StudioSettingsOptions.DEFAULT_UI_SCALE;
        public bool isSoundEnabled { get; set; } = StudioSettingsOptions.DEFAULT_SOUND_ENABLED;
        public bool IsUserFeedbackEnabled { get; set; } = StudioSettingsOptions.DEFAULT_USER_FEEDBACK_ENABLED;
        public bool IsOnboardingContentEnabled { get; set; } = StudioSettingsOptions.DEFAULT_ONBOARDING_CONTENT_ENABLED;
        public UiUtilities.MeasurementMetrics MeasurementMetric { get; set; } = StudioSettingsOptions.DEFAULT_MEASUREMENT_METRIC;
        public float calibrationCountdown { get; set; } = StudioSettingsOptions.DEFAULT_CALIBRATION_COUNTDOWN;
        public float recordingCountdown { get; set; } = StudioSettingsOptions.DEFAULT_RECORDING_COUNTDOWN;
        public bool isEnterIsolationModeAfterRecordingEnabled { get; set; } = StudioSettingsOptions.DEFAULT_ENTER_ISOLATION_MODE;
        public bool isAmbientOcclusionEnabled { get; set; } = StudioSettingsOptions.DEFAULT_AMBIENT_OCCLUSION_ENABLED;
        public bool IsMeshOutlineEnabled { get; set; } = StudioSettingsOptions.DEFAULT_MESH_OUTLINE_ENABLED;
        public int sensorHubListenPort { get; set; } = StudioSettingsOptions.DEFAULT_SENSOR_HUB_LISTEN_PORT;
        /// <summary>
        /// Starts empty rather than holding the default golem port. The setter is private, so
        /// outside code edits the list in place, while UpdateDto swaps in a fresh copy. After
        /// loading, StudioSettingsOptions.InitializeDefaultValues supplies the default port if the
        /// list is still empty.
        /// </summary>
        public List<int> sonyGolemListenPorts { get; private set; } = new List<int>();
        public int commandApiPort { get; set; } = StudioSettingsOptions.DEFAULT_COMMAND_API_PORT;
        public string commandApiKey { get; set; } = StudioSettingsOptions.DEFAULT_COMMAND_API_KEY;
        public bool IsSendUDPTriggerMessagesEnabled { get; set; } = StudioSettingsOptions.DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED;
        public bool IsReceiveUDPTriggerMessagesEnabled { get; set; } = StudioSettingsOptions.DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED;
        public int UDPTriggerMessagesPort { get; set; } = StudioSettingsOptions.DEFAULT_UDP_TRIGGER_MESSAGES_PORT;
        public bool IsAutoPairConnectedDevicesEnabled { get; set; } = StudioSettingsOptions.DEFAULT_AUTO_PAIR_CONNECTED_DEVICES;
        public bool ReInitializeCoilProOnCalibration { get; set; } = StudioSettingsOptions.DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION;
        public bool AutomaticallyUpdateStudio { get; set; } = StudioSettingsOptions.DEFAULT_AUTOMATICALLY_UPDATE_STUDIO;
        public bool UseNewLocomotionSolver { get; set; }
        
        /// <summary>
        /// Overwrites the properties one by one from the live settings, so calling it just before
        /// persisting keeps the DTO in step. A setting added to StudioSettingsOptions needs a line
        /// here and in the DTO-based constructor to survive a save and reload.
        /// </summary>
        public void UpdateDto(StudioSettingsOptions studioSettingsOptions)
        {
            userScale = studioSettingsOptions.userScale;
            isSoundEnabled = studioSettingsOptions.isSoundEnabled;
            IsUserFeedbackEnabled = studioSettingsOptions.IsUserFeedbackEnabled;
            IsOnboardingContentEnabled = studioSettingsOptions.IsOnboardingContentEnabled;
            MeasurementMetric = studioSettingsOptions.MeasurementMetric;
            AutomaticallyUpdateStudio = studioSettingsOptions.AutomaticallyUpdateStudio;
            UseNewLocomotionSolver = studioSettingsOptions.UseNewLocomotionSolver;
            calibrationCountdown = studioSettingsOptions.calibrationCountdown;
            recordingCountdown = studioSettingsOptions.recordingCountdown;
            isEnterIsolationModeAfterRecordingEnabled = studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled;
            isAmbientOcclusionEnabled = studioSettingsOptions.isAmbientOcclusionEnabled;
            IsMeshOutlineEnabled = studioSettingsOptions.IsMeshOutlineEnabled;
            IsAutoPairConnectedDevicesEnabled = studioSettingsOptions.IsAutoPairConnectedDevicesEnabled;
            ReInitializeCoilProOnCalibration = studioSettingsOptions.ReInitializeCoilProOnCalibration;
            sensorHubListenPort = studioSettingsOptions.sensorHubListenPort;
            // ToList builds a new list. Later edits to the live EventList therefore do not change
            // a DTO that was already filled, and edits to this DTO do not reach the live settings.
            sonyGolemListenPorts = studioSettingsOptions.sonyGolemListenPorts.ToList();
            commandApiPort = studioSettingsOptions.commandApiPort;
            commandApiKey = studioSettingsOptions.commandApiKey;
            IsSendUDPTriggerMessagesEnabled = studioSettingsOptions.IsSendUDPTriggerMessagesEnabled;
            IsReceiveUDPTriggerMessagesEnabled = studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled;
            UDPTriggerMessagesPort = studioSettingsOptions.UDPTriggerMessagesPort;
        }
    }
}
