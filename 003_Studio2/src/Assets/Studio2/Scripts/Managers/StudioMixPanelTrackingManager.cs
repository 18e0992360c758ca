/*
 * Turns user actions, device activity, errors and library activity in the studio into named
 * Mixpanel events, each with a property dictionary. Every tracking method builds its properties
 * and hands them to AddMixPanelTrackingEvent. That method may drop sampled events. For events
 * other than live production ones, it merges the properties over a copy of the shared base set
 * plus the current context and connected-device properties. It then serializes the result to JSON
 * and passes it to the runtime's publisher. The shared state is _baseProps, which Initialize and
 * AddPlatformProperty fill, and _sessionStarted, which pairs session_start with session_end.
 * Initialize should run first so events carry the platform properties and its log line finds the
 * keys it reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.DashboardView.UI;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Models;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using EntityMathematics.Extensions;
using EntitiesExporters.Export;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using EntityTypes.Enums;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using JalvorixSession;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using Studio.LiveStreamFrames.Structs;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Presets;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// One instance holds the base property set, the client id and the session flag for the whole
    /// run. Most public methods return void and do not await the Task from
    /// AddMixPanelTrackingEvent, so they return before the publisher finishes sending.
    /// TrackSessionEnd, TrackUserLogOut and TrackLiveProductionMetric instead return or await that
    /// Task.
    /// </summary>
    public class StudioMixPanelTrackingManager : IStudioMixPanelTrackingManager
    {
        /// <summary>
        /// Fixed-point format with two decimals, so 0.456f becomes "0.46". float.ToString(string)
        /// uses the current culture, so the decimal separator follows the machine's locale.
        /// TrackFaceModifierValueChanged uses it to format values before sending.
        /// </summary>
        public const string MIXPANEL_FLOAT_TO_STRING = "F2";
        /// <summary>
        /// AddMixPanelTrackingEvent compares a random draw from 0 to 99 against this threshold, and
        /// only for calls flagged sampledEvent. Draws at or below it return without sending
        /// anything.
        /// </summary>
        private const int SAMPLED_EVENT_PERCENTAGE = 10;

        /// <summary>
        /// Properties copied into every event that is not a live production metric, through
        /// PrepareInputPropertiesDict. Initialize and AddPlatformProperty fill it, and it is also
        /// serialized once in Initialize as the runtime's default event properties.
        /// </summary>
        private readonly Dictionary<string, object> _baseProps = new Dictionary<string, object>();
        /// <summary>
        /// A single Random instance used only to decide whether a sampled event is dropped.
        /// </summary>
        readonly Random _random = new Random();
        /// <summary>
        /// Set once in the constructor and attached as client_id to every outgoing event, both
        /// regular and live production.
        /// </summary>
        private readonly string _clientID;
        private readonly ILogger _logger;
        /// <summary>
        /// True between a sent session_start and a completed session_end. It keeps repeated start
        /// calls from emitting duplicates and keeps end calls without a start from emitting
        /// anything.
        /// </summary>
        private bool _sessionStarted;

        /// <summary>
        /// Only stores the client id and creates the logger. _baseProps stays empty until
        /// Initialize or AddPlatformProperty adds to it, so events sent before then carry only
        /// context, device and event properties.
        /// </summary>
        public StudioMixPanelTrackingManager(string clientID)
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<StudioMixPanelTrackingManager>();
            _clientID = clientID;
        }

        #region Base Events

        /// <summary>
        /// Appends platform properties to the shared base set, registers a JSON snapshot of that
        /// set with the runtime as default event properties, and logs a session summary. The log
        /// line reads keys such as "$app_version", "mac_address" and "$screen_dpi" through the
        /// dictionary indexer, so each must exist after AppendPlatformProperties or the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public void Initialize(SystemInfo systemInfo)
        {
            MixpanelPropertiesBuilder.AppendPlatformProperties(_baseProps, systemInfo);
            // The runtime gets a snapshot taken now. Properties added later through
            // AddPlatformProperty reach events through PrepareInputPropertiesDict, but this
            // registered default set does not change because the call is only made here.
            StudioRuntimeUnity.SetDefaultEventProperties(Newtonsoft.Json.JsonConvert.SerializeObject(_baseProps));

            // Log basic session info
            _logger.Information($"\n" +
                                $"Build: {_baseProps["$app_version"]}.{_baseProps["$app_build_number"]}\n" +
                                $"MAC Address: {_baseProps["mac_address"]}\n" +
                                $"OS: {_baseProps["$os"]}\n" +
                                $"Locale: {_baseProps["os_language"]}-{_baseProps["mp_country_code"]}\n" +
                                $"Resolution: {_baseProps["$screen_width"]}px x {_baseProps["$screen_height"]}px at {_baseProps["$screen_dpi"]} DPI");
        }

        /// <summary>
        /// Adds one entry to the shared base set, so it appears in every later regular event built
        /// from _baseProps. Events already serialized are unaffected. Duplicate handling is left to
        /// TryAddProperty.
        /// </summary>
        public void AddPlatformProperty(string key, object value)
        {
            MixpanelPropertiesBuilder.TryAddProperty(_baseProps, key, value);
        }
        /// <summary>
        /// The event name is the enum value's description string from GetDescription. No extra
        /// properties are passed, so the event carries only the base, context and device
        /// properties. The returned task is discarded.
        /// </summary>
        public void TrackGenericEvent(GenericMixpanelEvents genericEvent)
        {
            _ = AddMixPanelTrackingEvent(genericEvent.GetDescription());
        }

        /// <summary>
        /// The result message is sent as given under login_result, with no trimming or mapping.
        /// </summary>
        public void TrackLoginFailed(string resultMessage)
        {
            AddMixPanelTrackingEvent(
                "login_failed",
                new Dictionary<string, object>
                {
                    { "login_result", resultMessage }
                });
        }

        public void TrackLoginClicked(string loginType)
        {
            AddMixPanelTrackingEvent(
                "login_clicked",
                new Dictionary<string, object>
                {
                    { "login_type", loginType }
                });
        }

        /// <summary>
        /// Idempotent while a session is open: a second call returns without sending until
        /// TrackSessionEnd clears the flag. The flag is set before the event is sent, and the send
        /// is not awaited, so a later end call can run before this event has gone out.
        /// </summary>
        public void TrackSessionStart()
        {
            if (_sessionStarted)
            {
                return;
            }
            _sessionStarted = true;
            AddMixPanelTrackingEvent("session_start");
        }
        /// <summary>
        /// Returns at once, with no event, when no session was started. The flag is cleared only
        /// after the awaited send completes. If the send throws, the exception propagates through
        /// the await and the flag stays set.
        /// </summary>
        public async Task TrackSessionEnd()
        {
            if (!_sessionStarted)
            {
                return;
            }

            await AddMixPanelTrackingEvent("session_end");
            _sessionStarted = false;
        }

        /// <summary>
        /// Awaits user_log_out before ending the session, so the publisher receives the log-out
        /// event ahead of session_end. With no open session, only user_log_out is sent, because
        /// TrackSessionEnd returns early.
        /// </summary>
        public async Task TrackUserLogOut()
        {
            await AddMixPanelTrackingEvent("user_log_out");
            await TrackSessionEnd();
        }
        /// <summary>
        /// OfflineDuration.TotalDays is a double, so an offline window of 7 days and 12 hours is
        /// sent as 7.5. The plan type goes through ToMixpanelFormat, while the remaining flags are
        /// sent as plain booleans.
        /// </summary>
        public void TrackUserPlanEntitlementsLoaded(IPlanEntitlements entitlements)
        {
            AddMixPanelTrackingEvent(
                "user_plan_entitlements_loaded",
                new Dictionary<string, object>
                {
                    { "subscription_plan", MixpanelPropertiesBuilder.ToMixpanelFormat(entitlements.PlanType) },
                    { "offline_duration_days", entitlements.OfflineDuration.TotalDays },
                    { "skip_sync", entitlements.DisableSyncing },
                    { "face_capture_access", entitlements.AccessFaceCapture },
                    { "trial_rejected", entitlements.TrialRejected },
                });
        }
        #endregion

        #region Non-Session Events

        /// <summary>
        /// The view string is sent unchanged under camera_side.
        /// </summary>
        public void TrackCameraStateChange(string view)
        {
            AddMixPanelTrackingEvent("changed_camera_side",
                new Dictionary<string, object>
                {
                    { "camera_side", view }
                });
        }

        /// <summary>
        /// Sends only what differs between the original and the changed profile. panel_mode is
        /// always present, and name, color and measurements are added only when they changed.
        /// Measurement dimensions are taken from the original's Measurements keys, so a dimension
        /// present only in changedValues is never visited.
        /// </summary>
        public void TrackActorProfileUpdated(ActorProfileData changedValues, ActorProfileData originalValues, ActorProfilePanelMode panelMode)
        {
            var props = new Dictionary<string, object>
            {
                { "panel_mode", panelMode.ToString() }
            };

            // Name and color use !=, so an unchanged value adds no key and the event stays small.
            if (changedValues.Name != originalValues.Name)
            {
                props.Add("actor_name", changedValues.Name);
            }

            if (changedValues.Color != originalValues.Color)
            {
                props.Add("actor_color", changedValues.Color);
            }

            // GetDimensionValue returns each side's value and reports through its out flag whether
            // that value is an override.
            foreach (var dimension in originalValues.Measurements.Keys)
            {
                var originalValue = originalValues.GetDimensionValue(dimension, out var originalWasOverride);
                var updatedValue = changedValues.GetDimensionValue(dimension, out var updatedIsOverride);

                // A dimension is reported only when neither side is an override and the values
                // differ. For example, an original 175 that becomes 180, with both values not
                // overridden, adds the dimension's name with 180 formatted to one decimal in the
                // invariant culture. Once either side is an override, the dimension is left out
                // even if its value changed.
                if (!originalWasOverride && !updatedIsOverride && updatedValue != originalValue)
                {
                    props.Add($"{dimension}", UiUtilities.GetMeasurementString(updatedValue, precision: 1, CultureInfo.InvariantCulture));
                }
            }

            AddMixPanelTrackingEvent("actor_profile_set", props);
        }

        /// <summary>
        /// Records the calibration outcome and how many regular and coil actors were included.
        /// Count() enumerates each sequence in calibrationArgs once. The coil-specific properties
        /// are added only when a coil component is passed, so a null component leaves those four
        /// keys out entirely.
        /// </summary>
        public void TrackCalibrationPerformed(bool calibrationSuccessful, CalibrationRequestArgs calibrationArgs, CoilProComponent coilProComponent)
        {
            var props = new Dictionary<string, object>
            {
                {"calibration_success", calibrationSuccessful},
                {"global_positioning_calibration", calibrationArgs.DoCoilProCalibration},
                {"calibrated_actors_count", calibrationArgs.ActorsToCalibrate.Count()},
                {"calibrated_coil_actors_count", calibrationArgs.CoilActorsToCalibrate.Count()}
            };

            if (coilProComponent != null)
            {
                // coil_auto_set_height is the negation of UseCustomHeight, so a custom height
                // reports false. The height from the floor is converted through MetersToCm before
                // it is sent.
                props.Add("coil_auto_set_height", !coilProComponent.UseCustomHeight);
                props.Add("coil_height_cm", UiUtilities.MetersToCm(coilProComponent.GetHeightFromFloor()));
                props.Add("coil_is_upside_down", coilProComponent.IsUpsideDown());
                props.Add("coil_capture_space_visible", coilProComponent.IsCaptureSpaceVisible);
            }

            AddMixPanelTrackingEvent("calibration_performed", props);
        }

        /// <summary>
        /// Looks up each paired device on the actor through its TryGet method. The results are then
        /// reused both for the summary flags and for deciding which per-device properties are
        /// added.
        /// </summary>
        public void TrackActorCalibrated(NewtonComponent newtonComponent, CommandAPICalibrationInput input)
        {
            var hasCapture = newtonComponent.TryGetPairedBodyCapture(out var pairedCapture);
            var hasLeftSmartglove = newtonComponent.TryGetPairedSmartgloveLeft(out var leftSmartglovePair);
            var hasRightSmartglove = newtonComponent.TryGetPairedSmartgloveRight(out var rightSmartglovePair);
            var hasFaceCapture = newtonComponent.TryGetPairedFaceCapture(out var faceCapturePair);
            var hasCoilPro = CoilProHelper.IsCoilProConnected(newtonComponent, out var coilProComponent);

            // calibrated_smartsuit needs the suit not to be skipped and the actor to be paired to
            // a Smartsuit Pro. calibrated_smartgloves needs gloves not skipped and both the left
            // and right glove paired, so a single paired glove reports false.
            var props = new Dictionary<string, object>
            {
                { "calibrated_smartsuit", !input.skipSuit && newtonComponent.IsPairedToSmartsuitPro() },
                { "calibrated_smartgloves", !input.skipGloves && hasLeftSmartglove && hasRightSmartglove },
                { "coil_connected", hasCoilPro },
            };


            // Only when a coil is connected are the coil calibration flags and the glove
            // arm-sensor distances added. The distance is the magnitude of each glove's arm sensor
            // position, for example (0.3, 0.4, 0) gives 0.5, and MetersToCm converts it before
            // sending.
            if (hasCoilPro)
            {
                newtonComponent.GetPairedSmartgloveLeft().device.TryGetArmSensorPosition(out var leftSmartglovePosition, out _);
                newtonComponent.GetPairedSmartgloveRight().device.TryGetArmSensorPosition(out var rightSmartglovePosition, out _);
                props.Add("calibrated_coil_pro", !input.skipCoil);
                props.Add("calibrated_coil_pro_auto_height", !input.skipCoil_Y);
                props.Add("coil_distance_smartglove_left_cm", UiUtilities.MetersToCm(leftSmartglovePosition.Magnitude()));
                props.Add("coil_distance_smartglove_right_cm", UiUtilities.MetersToCm(rightSmartglovePosition.Magnitude()));
            }

            // Each paired device adds its formatted input device kind and its hub id under its own
            // prefix. When a pairing is missing, both of its keys are absent instead of holding
            // empty values.
            if (hasCapture)
            {
                props.Add("body_device", MixpanelPropertiesBuilder.ToMixpanelFormat(pairedCapture.device.GetInputDevice()));
                props.Add("body_device_hub_id", pairedCapture.device.DeviceID);
            }

            if (hasLeftSmartglove)
            {
                props.Add("hand_left_device", MixpanelPropertiesBuilder.ToMixpanelFormat(leftSmartglovePair.device.GetInputDevice()));
                props.Add("hand_left_device_hub_id", leftSmartglovePair.device.DeviceID);
            }

            if (hasRightSmartglove)
            {
                props.Add("hand_right_device", MixpanelPropertiesBuilder.ToMixpanelFormat(rightSmartglovePair.device.GetInputDevice()));
                props.Add("hand_right_device_hub_id", rightSmartglovePair.device.DeviceID);
            }

            if (hasFaceCapture)
            {
                props.Add("face_capture_device", MixpanelPropertiesBuilder.ToMixpanelFormat(faceCapturePair.device.GetInputDevice()));
                props.Add("face_capture_device_hub_id", faceCapturePair.device.DeviceID);
            }

            AddMixPanelTrackingEvent("actor_calibrated", props);
        }

        /// <summary>
        /// Sends the panel's new open state as graph_panel_shown.
        /// </summary>
        public void TrackGraphPanelToggle(bool graphPanelOpen)
        {
            AddMixPanelTrackingEvent("graph_panel_toggled",
                new Dictionary<string, object>
                {
                    { "graph_panel_shown", graphPanelOpen }
                });
        }

        /// <summary>
        /// Combines clip and motion counts with the flattened world data and every export option.
        /// Option names go through ToMixpanelFormat. All entries use Dictionary.Add, so a key
        /// produced twice by world data, options or the two counts throws ArgumentException before
        /// anything is sent.
        /// </summary>
        public void TrackExportClips(MixpanelExportData data)
        {
            var props = new Dictionary<string, object>();
            props.Add("clips_count", data.ClipsCount);
            props.Add("motions_count", data.MotionsCount);
            foreach (var keyValue in data.WorldData.ToMixpanelFormat())
            {
                props.Add(keyValue.Key, keyValue.Value);
            }

            foreach (var keyValue in MixpanelPropertiesBuilder.ToStringDictionary(data.Options))
            {
                props.Add(MixpanelPropertiesBuilder.ToMixpanelFormat(keyValue.Key), keyValue.Value);
            }

            AddMixPanelTrackingEvent("export", props);
        }

        /// <summary>
        /// Compares the string forms of the new and previous export options and reports only the
        /// names of options whose values differ. For example, if only one option's value text
        /// changed, changed_options is a one-element list holding that option's name. Reading
        /// prevDict by indexer requires every key in the new options to exist in the previous ones,
        /// or it throws KeyNotFoundException.
        /// </summary>
        public void TrackExportOptionsChanged(ExportOptions newOptions, ExportOptions prevOptions)
        {
            var newDict = MixpanelPropertiesBuilder.ToStringDictionary(newOptions);
            var prevDict = MixpanelPropertiesBuilder.ToStringDictionary(prevOptions);

            var diff = new List<string>();

            foreach (var keyValue in newDict)
            {
                if (keyValue.Value != prevDict[keyValue.Key])
                {
                    diff.Add(keyValue.Key);
                }
            }

            // Sent as a sampled event, so some calls are dropped in AddMixPanelTrackingEvent. The
            // list of names is serialized as a JSON array.
            AddMixPanelTrackingEvent(
                "export_options_changed",
                new Dictionary<string, object>
                {
                    { "changed_options", diff },
                },
                sampledEvent: true);
        }

        /// <summary>
        /// Describes a forwarding start: target, live-scene flag, world data, and the connections
        /// marked isIncluded. Connections not included are ignored for both the count and the
        /// format.
        /// </summary>
        public void TrackLiveStreamStart(MixpanelLivestreamingData data)
        {
            var properties = new Dictionary<string, object>
            {
                { "target", MixpanelPropertiesBuilder.ToMixpanelFormat(data.Target) },
                {"live_scene", data.IsLiveScene },
            };

            foreach (var keyValue in data.WorldData.ToMixpanelFormat())
            {
                properties.Add(keyValue.Key, keyValue.Value);
            }
            // ToList materializes the filter once, so Count and the loop below see the same items.
            var items = data.ConnectionItems.Where(x => x.isIncluded).ToList();
            var dataFormats = new Dictionary<string, object>();
            // TryAdd with the fixed key "format" keeps only the first included item's data format,
            // because later items find the key already present. With no included items,
            // data_formats is an empty object and active_connections is 0.
            foreach (var item in items)
            {
                dataFormats.TryAdd("format", MixpanelPropertiesBuilder.ToMixpanelFormat(item.dataFormat));
            }
            properties.Add("active_connections", items.Count);
            properties.Add("data_formats", dataFormats);
            AddMixPanelTrackingEvent("started_forwarding", properties);
        }

        /// <summary>
        /// Only the formatted target is sent. The connection add and delete events below use the
        /// same single-property shape.
        /// </summary>
        public void TrackLiveStreamStop(LiveStreamingTarget target)
        {
            AddMixPanelTrackingEvent("stopped_forwarding",
                new Dictionary<string, object>
                {
                    { "target", MixpanelPropertiesBuilder.ToMixpanelFormat(target) }
                });
        }

        public void TrackLiveStreamConnectionAdded(LiveStreamingTarget target)
        {
            AddMixPanelTrackingEvent("livestream_connection_added",
                new Dictionary<string, object>
                {
                    { "target", MixpanelPropertiesBuilder.ToMixpanelFormat(target) }
                });
        }

        public void TrackLiveStreamConnectionDeleted(LiveStreamingTarget target)
        {
            AddMixPanelTrackingEvent("livestream_connection_deleted",
                new Dictionary<string, object>
                {
                    { "target", MixpanelPropertiesBuilder.ToMixpanelFormat(target) }
                });
        }

        /// <summary>
        /// countdown_used is true for any nonzero length, and the raw length is sent alongside it.
        /// A length of 0 gives false and 0.
        /// </summary>
        public void TrackRecordingStarted(int countdownLength)
        {
            AddMixPanelTrackingEvent("recording_started",
                new Dictionary<string, object>
                {
                    { "countdown_used", countdownLength != 0 },
                    { "countdown_length", countdownLength }
                });
        }

        /// <summary>
        /// Reads the duration, clip count and guid straight from the clip player at the moment it
        /// is called. World data is built from the player with a null second argument and merged
        /// with Add, so a key shared with the fixed properties throws ArgumentException.
        /// </summary>
        public void TrackRecordingStopped(IClipPlayer clipPlayer, bool clipNameDefined, bool recordedInFolder)
        {
            // recorded_in_folder - was the clip recorded inside a folder, or straight into workspace root
            var props = new Dictionary<string, object>
            {
                { "recording_duration", clipPlayer.GetDuration() },
                { "clip_name_defined", clipNameDefined },
                { "recorded_in_folder", recordedInFolder },
                { "clips_count", clipPlayer.GetClips().Count },
                { "clip_id", clipPlayer.guid }
            };

            var worldDataProps = MixpanelPropertiesBuilder.GetMixpanelWorldData(clipPlayer, null);
            foreach (var keyValue in worldDataProps.ToMixpanelFormat())
            {
                props.Add(keyValue.Key, keyValue.Value);
            }

            AddMixPanelTrackingEvent("recording_stopped", props);
        }

        /// <summary>
        /// Starts with the clip's id and duration plus world data. It then adds extra properties by
        /// runtime type: filter states and coil statistics for an ActorClip, and face filter
        /// metrics for an IActorClip. The two type checks are independent, so a clip that matches
        /// both receives both sets.
        /// </summary>
        public void TrackClipRecorded(AnimationClip clip)
        {
            var props = new Dictionary<string, object>
            {
                {"clip_id", clip.guid.ToString()},
                {"clip_duration", clip.GetDuration()}
            };

            var worldDataProps = MixpanelPropertiesBuilder.GetMixpanelWorldData(clip, null);
            foreach (var keyValue in worldDataProps.ToMixpanelFormat())
            {
                props.Add(keyValue.Key, keyValue.Value);
            }

            if (clip is ActorClip actorClip)
            {
                // Each filter key K becomes filter_K_enabled. TryAdd keeps whichever value was
                // added first, so a collision with an existing key keeps the earlier value.
                var disabledFilters = MixpanelPropertiesBuilder.GetActorClipFilters(actorClip);
                foreach (var keyValue in disabledFilters)
                {
                    props.TryAdd($"filter_{keyValue.Key}_enabled", keyValue.Value);
                }

                // The coil statistics come from the clip itself through GetCoilProStatistics and
                // are merged with Add, so a duplicate key throws ArgumentException.
                if (CoilProHelper.IsCoilProAttached(actorClip, out var coilPro))
                {
                    var coilProStats = MixpanelPropertiesBuilder.GetCoilProStatistics(actorClip);
                    foreach (var keyValue in coilProStats)
                    {
                        props.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }

            if (clip is IActorClip actorClipCasted)
            {
                // Face filter metrics keep their own keys and are merged with TryAdd, so existing
                // keys win.
                var faceFilterMetrics = MixpanelPropertiesBuilder.GetActorClipFaceFilters(actorClipCasted);
                foreach (var keyValue in faceFilterMetrics)
                {
                    props.TryAdd($"{keyValue.Key}", keyValue.Value);
                }
            }

            AddMixPanelTrackingEvent("clip_recorded", props);
        }

        public void TrackBoostModeToggled(bool isBoostModeOn)
        {
            AddMixPanelTrackingEvent("boost_mode_toggled",
                new Dictionary<string, object>
                {
                    { "boost_mode_enabled", isBoostModeOn }
                });
        }

        /// <summary>
        /// Reports a newly connected live input device with its identity, firmware, connection type
        /// and initialization result. Sensor firmware is added only when the device has sensors,
        /// and error_type is added only when it reports an error.
        /// </summary>
        public void TrackLiveInputDeviceConnected(IJalvorixDevice device, ConnectionType connectionType)
        {
            var properties = new Dictionary<string, object>
            {
                { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDevice) },
                { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDeviceType) },
                { "device_id", device.HubCpuID },
                { "device_hub_firmware", device.CurrentHubVersion.ToString() },
                { "device_prod_assembly", device.HubProductionAssemblyNumber },
                { "device_hub_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber },
                { "connection_type", MixpanelPropertiesBuilder.ToMixpanelFormat(connectionType) },
                { "successfully_initialized", device.InitializedSuccessfully }
            };

            if (device.HasSensors)
            {
                properties.Add("device_sensor_firmware", device.CurrentSensorVersion.ToString());
            }

            // Important to add these props even if they're false - mixpanel doesn't have a
            // zero-value constraint so it cannot aggregate identical values if it doesn't see one branch
            properties.Add("has_error", device.HasError);
            if (device.HasError)
            {
                properties.Add("error_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.ErrorType));
            }

            AddMixPanelTrackingEvent("live_input_device_connected", properties);

            // After the connection event is queued, a combined Smartgloves device is checked for a
            // mismatched pair. If one is found, a second invalid_smartglove_pair event is sent. An
            // exception thrown by TrackSmartgloveInvalidPair would leave this method after the
            // first event was already handed off.
            if (device.InputDevice == InputDevices.Smartgloves
                && JalvorixDeviceHelper.HasInvalidSmartglovesPair(device, out var left, out var right))
            {
                TrackSmartgloveInvalidPair(left, right);
            }
        }

        /// <summary>
        /// Sends the live input's formatted device kind and type, plus whether a coil is attached
        /// and whether its signal is present.
        /// </summary>
        public void TrackLiveActionConnected(UILiveInput liveInput)
        {
            AddMixPanelTrackingEvent("live_action_connected",
                new Dictionary<string, object>
                {
                    { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(liveInput.InputDevice) },
                    { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(liveInput.DeviceType) },
                    { "coil_attached", liveInput.HasAttachedCoilPro },
                    { "coil_connected", liveInput.HasAttachedCoilProSignal }
                });
        }

        /// <summary>
        /// Each value is a lazy LINQ sequence. It is enumerated when the properties are serialized
        /// in AddMixPanelTrackingEvent, which happens before that method returns. The three arrays
        /// keep input order, so index i in each refers to the same component.
        /// </summary>
        public void TrackLiveInputDevicesPaired(List<BaseLiveInputComponent> liveInputsPaired)
        {
            AddMixPanelTrackingEvent("live_input_device_paired",
                new Dictionary<string, object>
                {
                    { "device_hub_id", liveInputsPaired.Select(x => x.DeviceID) },
                    { "device", liveInputsPaired.Select(x => MixpanelPropertiesBuilder.ToMixpanelFormat(x.GetInputDevice())) },
                    { "device_type", liveInputsPaired.Select(x => MixpanelPropertiesBuilder.ToMixpanelFormat(x.GetInputDeviceType())) }
                });
        }

        /// <summary>
        /// Both visibility states and the entity type go through ToMixpanelFormat. The mesh
        /// visibility event below has the same shape under a different name.
        /// </summary>
        public void TrackAssetVisibilityChanged(EntityType entityType, EntityVisibilityState visibilityFrom, EntityVisibilityState visibilityTo)
        {
            AddMixPanelTrackingEvent("asset_visibility_changed",
                new Dictionary<string, object>
                {
                    { "asset_type", MixpanelPropertiesBuilder.ToMixpanelFormat(entityType) },
                    { "changed_from", MixpanelPropertiesBuilder.ToMixpanelFormat(visibilityFrom) },
                    { "changed_to", MixpanelPropertiesBuilder.ToMixpanelFormat(visibilityTo) }
                });
        }

        public void TrackMeshVisibilityChanged(EntityType entityType, MeshVisibilityState visibilityFrom, MeshVisibilityState visibilityTo)
        {
            AddMixPanelTrackingEvent("mesh_visibility_changed",
                new Dictionary<string, object>
                {
                    { "asset_type", MixpanelPropertiesBuilder.ToMixpanelFormat(entityType) },
                    { "changed_from", MixpanelPropertiesBuilder.ToMixpanelFormat(visibilityFrom) },
                    { "changed_to", MixpanelPropertiesBuilder.ToMixpanelFormat(visibilityTo) }
                });
        }

        /// <summary>
        /// A null inputDevice is tolerated: both device fields then read "(??)" while the filter
        /// and its state are still sent.
        /// </summary>
        public void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled, BaseLiveInputComponent inputDevice)
        {
            AddMixPanelTrackingEvent("actor_body_filter_toggled",
                new Dictionary<string, object>
                {
                    { "filter_type", MixpanelPropertiesBuilder.ToMixpanelFormat(filterType) },
                    { "enabled", enabled },
                    { "device_type", inputDevice?.GetInputDeviceTypeDisplayName() ?? "(??)" },
                    { "device", inputDevice?.GetInputDeviceDisplayName() ?? "(??)" }
                });
        }

        /// <summary>
        /// inputDevice is dereferenced directly, so it must be non-null here. A null throws
        /// NullReferenceException before any event is built.
        /// </summary>
        public void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled, BaseLiveInputComponent inputDevice)
        {
            AddMixPanelTrackingEvent("actor_hand_filter_toggled",
                new Dictionary<string, object>
                {
                    { "filter_type", MixpanelPropertiesBuilder.ToMixpanelFormat(filterType) },
                    { "enabled", enabled },
                    { "device_type", inputDevice.GetInputDeviceTypeDisplayName() },
                    { "device", inputDevice.GetInputDeviceDisplayName() }
                });
        }

        /// <summary>
        /// The event name depends on how the attempt started: autoConnect true sends
        /// wifi_autoconnect_performed, false sends wifi_settings_applied. Both share the device
        /// identity and the three connection flags.
        /// </summary>
        public void TrackWifiConnectAttempted(
            IJalvorixDevice device,
            bool autoConnect,
            NetworkConfiguration? networkConfig,
            bool customNetworkName,
            bool connectedToNetwork,
            bool connectedToComputer)
        {
            var eventName = autoConnect ? "wifi_autoconnect_performed" : "wifi_settings_applied";

            var props = new Dictionary<string, object>
            {
                { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDevice) },
                { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDeviceType) },
                { "device_displayname", device.DisplayName },
                { "device_id", device.HubCpuID },
                { "device_hub_firmware", device.CurrentHubVersion.ToString() },
                { "device_prod_assembly", device.HubProductionAssemblyNumber },
                { "device_hub_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber },
                { "manual_wifi_network_name", customNetworkName },

                // If network connection falls through we should see a different metrics value pop up here
                { "connected_to_network", connectedToNetwork },
                { "connected_to_computer", connectedToComputer },
            };

            // Security type, frequency band and DHCP mode are added only when a network
            // configuration was supplied. A null config leaves all three keys out.
            if (networkConfig.HasValue)
            {
                props.Add("security_type", MixpanelPropertiesBuilder.ToMixpanelFormat(networkConfig.Value.SecurityType));
                props.Add("frequency_band", MixpanelPropertiesBuilder.ToMixpanelFormat(networkConfig.Value.RsiBand));
                props.Add("dhcp_mode", MixpanelPropertiesBuilder.ToMixpanelFormat(networkConfig.Value.DhcpMode));
            }

            AddMixPanelTrackingEvent(eventName, props);
        }

        /// <summary>
        /// The event name encodes upgrade versus reinstall. Only the device kind and type are sent,
        /// with no version numbers. The sensor firmware variant below follows the same rule.
        /// </summary>
        public void TrackHubFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade)
        {
            var eventName = isUpgrade ? "firmware_upgrade_requested" : "firmware_reinstall_requested";
            AddMixPanelTrackingEvent(
                eventName,
                new Dictionary<string, object>
                {
                    { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDevice) },
                    { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDeviceType) },

                });
        }

        public void TrackSensorFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade)
        {
            var eventName = isUpgrade ? "sensor_firmware_upgrade_requested" : "sensor_firmware_reinstall_requested";
            AddMixPanelTrackingEvent(
                eventName,
                new Dictionary<string, object>
                {
                    { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDevice) },
                    { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDeviceType) },

                });
        }

        /// <summary>
        /// Records which parts were updated and whether each was an upgrade or a reinstall. Keys
        /// for a part whose update flag is false are omitted entirely.
        /// </summary>
        public void TrackFirmwareUpdated(
            IJalvorixDevice device,
            bool hubFwUpdated, FirmwareVersion hubFwFrom, FirmwareVersion hubFwTo,
            bool sensorFwUpdated, FirmwareVersion sensorFwFrom, FirmwareVersion sensorFwTo)
        {
            var props = new Dictionary<string, object>
            {
                { "device", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDevice) },
                { "device_type", MixpanelPropertiesBuilder.ToMixpanelFormat(device.InputDeviceType) },
            };

            // For each updated part, reinstall is true when the from and to versions are equal and
            // upgrade is its negation, so exactly one of the two is true. A hub going from 1.2 to
            // 1.3 reports upgrade true and reinstall false.
            if (hubFwUpdated)
            {
                props.TryAdd("firmware_version_from", hubFwFrom.ToString());
                props.TryAdd("firmware_version_to", hubFwTo.ToString());
                props.TryAdd("firmware_reinstall", hubFwFrom.Equals(hubFwTo));
                props.TryAdd("firmware_upgrade", !hubFwFrom.Equals(hubFwTo));
            }

            if (sensorFwUpdated)
            {
                props.TryAdd("sensor_firmware_version_from", sensorFwFrom.ToString());
                props.TryAdd("sensor_firmware_version_to", sensorFwTo.ToString());
                props.TryAdd("sensor_firmware_reinstall", sensorFwFrom.Equals(sensorFwTo));
                props.TryAdd("sensor_firmware_upgrade", !sensorFwFrom.Equals(sensorFwTo));
            }

            AddMixPanelTrackingEvent(
                "firmware_update_performed",
                props);
        }

        /// <summary>
        /// Both overloads send paywall_modal_shown with a modal_type, so modal types from either
        /// enum land under one event name.
        /// </summary>
        public void TrackPaywallModalShown(PaywallModalType modalType, string source)
        {
            AddMixPanelTrackingEvent("paywall_modal_shown",
                new Dictionary<string, object>
                {
                    { "modal_type", MixpanelPropertiesBuilder.ToMixpanelFormat(modalType) },
                    { "source", source },
                });
        }

        public void TrackPaywallModalShown(GenericPaywallTypes modalType, string source)
        {
            AddMixPanelTrackingEvent("paywall_modal_shown",
                new Dictionary<string, object>
                {
                    { "modal_type", MixpanelPropertiesBuilder.ToMixpanelFormat(modalType) },
                    { "source", source },
                });
        }

        /// <summary>
        /// The user action string is sent as given, together with the formatted modal type.
        /// </summary>
        public void TrackPaywallModalUserAction(string action, PaywallModalType modalType)
        {
            AddMixPanelTrackingEvent("paywall_modal_user_action",
                new Dictionary<string, object>
                {
                    { "user_action", action },
                    { "modal_type", MixpanelPropertiesBuilder.ToMixpanelFormat(modalType) }
                });
        }

        /// <summary>
        /// error_message is sent even when the activation succeeded, holding whatever string the
        /// caller passed.
        /// </summary>
        public void TrackFaceCaptureTrialActivated(bool result, string errorMessage)
        {
            AddMixPanelTrackingEvent("face_capture_trial_activation",
                new Dictionary<string, object>
                {
                    { "result", result },
                    { "error_message", errorMessage }
                });
        }

        public void TrackUpgradeButtonClicked(string sourcePanel)
        {
            AddMixPanelTrackingEvent("upgrade_plan_clicked",
                new Dictionary<string, object>
                {
                    { "ui_panel_source", sourcePanel },
                });
        }

        /// <summary>
        /// The project id object is placed in the properties unconverted, so its JSON form is
        /// whatever Json.NET produces for ProjectId.
        /// </summary>
        public void TrackDashboardProjectViewed(ProjectId projectId)
        {
            AddMixPanelTrackingEvent("project_opened",
                new Dictionary<string, object> { { "project_id", projectId } });
        }

        public void TrackDashboardProjectCreated()
        {
        }
        public void TrackDashboardProjectDeleted()
        {
        }

        /// <summary>
        /// Project and scene ids go in unconverted. Only the open source is formatted with
        /// ToMixpanelFormat.
        /// </summary>
        public void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource)
        {
            AddMixPanelTrackingEvent("scene_opened",
                new Dictionary<string, object>
                {
                    { "project_id", projectId },
                    { "scene_id", sceneId },
                    { "opened_source", MixpanelPropertiesBuilder.ToMixpanelFormat(openedSource) }
                });
        }

        public void TrackDashboardSceneCreated()
        {
        }
        public void TrackDashboardSceneDeleted()
        {
        }

        /// <summary>
        /// The promo name and URL are sent as given.
        /// </summary>
        public void TrackDashboardHomePromoTileClicked(string promoName, string url)
        {
            AddMixPanelTrackingEvent("dashboard_home_promotile_clicked",
                new Dictionary<string, object>
                {
                    { "promo_name", promoName },
                    { "url", url }
                });
        }

        public void TrackDashboardTeamDropdownButtonClicked(string buttonClicked)
        {
            AddMixPanelTrackingEvent("team_dropdown_button_clicked",
                new Dictionary<string, object>
                {
                    { "button_clicked", buttonClicked },
                });
        }

        /// <summary>
        /// The panel and layout enums are both formatted with ToMixpanelFormat.
        /// </summary>
        public void TrackDashboardViewLayoutChanged(DashboardPanelsEnum panel, ViewLayoutType viewLayoutType) 
        {
            AddMixPanelTrackingEvent("dashboard_view_layout_changed",
                new Dictionary<string, object>
                {
                    { "panel", MixpanelPropertiesBuilder.ToMixpanelFormat(panel) },
                    { "layout_type", MixpanelPropertiesBuilder.ToMixpanelFormat(viewLayoutType) }
                });
        }

        /// <summary>
        /// The sort direction is sent as a boolean next to the formatted sorting type.
        /// </summary>
        public void TrackDashboardSortingChanged(DashboardPanelsEnum panel, SortingOption sorting)
        {
            AddMixPanelTrackingEvent("dashboard_sorting_changed",
                new Dictionary<string, object>
                {
                    { "panel", MixpanelPropertiesBuilder.ToMixpanelFormat(panel) },
                    { "sorting_type", MixpanelPropertiesBuilder.ToMixpanelFormat(sorting.SortingType) },
                    { "is_descending", sorting.IsDescending }
                });
        }

        public void TrackWhatsNewEntryClicked(string version, string url)
        {
            AddMixPanelTrackingEvent("whats_new_entry_clicked",
                new Dictionary<string, object>
                {
                    { "version", version},
                    { "url", url }
                });
        }

        /// <summary>
        /// Both ends of the visible range are converted to seconds with GetSeconds before sending.
        /// </summary>
        public void TrackClipVisibleRangeChanged(Guid clipGuid, TimeRangeLong visibleArea)
        {
            AddMixPanelTrackingEvent("visible_range_changed",
                new Dictionary<string, object>
                {
                    { "clip_guid", clipGuid },
                    { "start_time_sec", visibleArea.start.GetSeconds() },
                    { "end_time_sec", visibleArea.end.GetSeconds() }
                });
        }

        /// <summary>
        /// moved_forward compares the start frames, so an equal start reports false. For example, a
        /// start moving from frame 120 to frame 150 reports true. The reported times are the new
        /// range's.
        /// </summary>
        public void TrackClipLayerMoved(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
            AddMixPanelTrackingEvent("clip_layer_moved",
                new Dictionary<string, object>
                {
                    { "clip_guid", clipGuid },
                    { "moved_forward", newRange.start.GetFrame() > oldRange.start.GetFrame() },
                    { "start_time_sec", newRange.start.GetSeconds() },
                    { "end_time_sec", newRange.end.GetSeconds() }
                });
        }

        /// <summary>
        /// range_increased compares the non-negative durations. range_change is the new duration in
        /// seconds minus the old one. Growing from 2.0 s to 3.5 s gives true and 1.5, and shrinking
        /// gives a negative change.
        /// </summary>
        public void TrackClipLayerResized(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
            AddMixPanelTrackingEvent("clip_layer_resized",
                new Dictionary<string, object>
                {
                    { "clip_guid", clipGuid },
                    { "range_increased", newRange.nonNegativeDuration > oldRange.nonNegativeDuration},
                    { "range_change", newRange.nonNegativeDuration.GetSeconds() - oldRange.nonNegativeDuration.GetSeconds() },
                    { "start_time_sec", newRange.start.GetSeconds() },
                    { "end_time_sec", newRange.end.GetSeconds() }
                });
        }

        /// <summary>
        /// Copies every survey answer into the survey event. Any answer whose key contains "nps"
        /// and whose value parses as an integer also sends a separate user_nps event, before the
        /// survey event itself. For example, an "nps" answer of "9" sends score 9, while a value
        /// like "n/a" appears only in the survey event.
        /// </summary>
        public void TrackUserRatingSurvey(Dictionary<string, string> answers, UserRatingActions trigger)
        {
            var props = new Dictionary<string, object>();
            foreach (var answer in answers)
            {
                props.Add(answer.Key, answer.Value);
                // NPS scores are also tracked as a separate event
                if (answer.Key.Contains("nps") &&
                    int.TryParse(answer.Value, out var score))
                {
                    AddMixPanelTrackingEvent("user_nps",
                        new Dictionary<string, object>
                        {
                            {"score", score},
                            {"trigger", MixpanelPropertiesBuilder.ToMixpanelFormat(trigger)},
                        });
                }
            }
            // trigger is added with Add after the answers, so an answer already keyed "trigger"
            // makes this throw ArgumentException and neither remaining event is sent.
            props.Add("trigger", MixpanelPropertiesBuilder.ToMixpanelFormat(trigger));
            AddMixPanelTrackingEvent("user_rating_survey", props);
        }

        /// <summary>
        /// The called function name is sent as given.
        /// </summary>
        public void TrackCommandAPICalled(string functionCalled)
        {
            AddMixPanelTrackingEvent("command_api_called",
                new Dictionary<string, object>
                {
                    { "function_called", functionCalled }
                });
        }

        public void TrackShortcutActionFired(string shortcutActionName)
        {
            AddMixPanelTrackingEvent("shortcut_action_fired",
                new Dictionary<string, object>
                {
                    {"shortcut_action_name", shortcutActionName }
                });
        }

        public void TrackOnboardingButtonClicked(string onboardingButton)
        {
            AddMixPanelTrackingEvent("onboarding_button_clicked",
                new Dictionary<string, object>
                {
                    {"button_clicked", onboardingButton }
                });
        }

        public void TrackHeaderUserDropdownButtonClicked(string buttonClicked)
        {
            AddMixPanelTrackingEvent("user_dropdown_button_clicked",
                new Dictionary<string, object>
                {
                    { "button_clicked", buttonClicked },
                });
        }

        public void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked)
        {
            AddMixPanelTrackingEvent("help_and_support_button_clicked",
                new Dictionary<string, object>
                {
                    { "button_clicked", buttonClicked },
                });
        }

        /// <summary>
        /// Sends both the formatted article name and the URL that GetUrl resolves for it.
        /// </summary>
        public void TrackHelpLinkClicked(HelpArticles helpArticle)
        {
            AddMixPanelTrackingEvent("help_link_clicked",
                new Dictionary<string, object>
                {
                    { "help_name", MixpanelPropertiesBuilder.ToMixpanelFormat(helpArticle) },
                    { "help_url", helpArticle.GetUrl()}
                });
        }

        public void TrackClipFolderDeleted(bool alsoDeleteContent)
        {
            AddMixPanelTrackingEvent("clip_folder_deleted",
                new Dictionary<string, object>
                {
                    {"folder_content_also_deleted", alsoDeleteContent }
                });
        }

        /// <summary>
        /// Both flags are sent, so a move between two folders reports true for each.
        /// </summary>
        public void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder)
        {
            AddMixPanelTrackingEvent("clip_folder_moved",
                new Dictionary<string, object>
                {
                    {"moved_from_folder", movedFromFolder },
                    {"moved_to_folder", movedIntoFolder }
                });
        }

        public void TrackElevationTrackingSnapspacingToggled(bool enabled)
        {
            AddMixPanelTrackingEvent("elevation_tracking_snapspacing_toggled",
                new Dictionary<string, object>
                {
                    {"changed_to", enabled }
                });
        }

        /// <summary>
        /// The step height float is sent unconverted under changed_to_cm.
        /// </summary>
        public void TrackElevationTrackingSnapspacingValueChanged(float stepHeight)
        {
            AddMixPanelTrackingEvent("elevation_tracking_snapspacing_value_changed",
                new Dictionary<string, object>
                {
                    {"changed_to_cm", stepHeight }
                });
        }

        /// <summary>
        /// The boolean rating is mapped to the strings "positive" and "negative", and world data
        /// from the clip player is merged in with Add.
        /// </summary>
        public void TrackRecordedClipRating(IClipPlayer clipPlayer, bool positiveRating)
        {
            var props = new Dictionary<string, object>
            {
                {"clip_id", clipPlayer.guid.ToString() },
                {"rating", positiveRating ? "positive" : "negative" },
                {"recording_duration", clipPlayer.GetDuration() }
            };

            var worldDataProps = MixpanelPropertiesBuilder.GetMixpanelWorldData(clipPlayer, null);
            foreach (var keyValue in worldDataProps.ToMixpanelFormat())
            {
                props.Add(keyValue.Key, keyValue.Value);
            }

            AddMixPanelTrackingEvent("recorded_clip_rated", props);
        }

        public void TrackSampleSceneCopied(string sceneName)
        {
            // The name is lowercased with invariant rules, spaces become underscores, and question
            // marks are removed, so "My Scene?" is sent as "my_scene".
            var sceneNameFormatted = sceneName.ToLowerInvariant().Replace(" ", "_").Replace("?", "");
            AddMixPanelTrackingEvent("sample_scene_copied", new Dictionary<string, object>
            {
                {"sample_scene_name", sceneNameFormatted }
            });
        }
        #endregion

        #region Error events

        /// <summary>
        /// When a dictionary is passed in, that same dictionary receives the error properties, so
        /// the caller's object is modified. If it already holds error_code, error_code_name or
        /// error_title, Add throws ArgumentException. The numeric code is formatted with "D", so
        /// code 42 becomes "42".
        /// </summary>
        public void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex,
            Dictionary<string, object> props = null)
        {
            props ??= new Dictionary<string, object>();
            props.Add("error_code", ((int)errorMessage.ErrorCode).ToString("D"));
            props.Add("error_code_name", errorMessage.ErrorCode.ToMixpanelFormat());
            props.Add("error_title", errorMessage.ErrorTitle);
            // Exception details are appended by the builder after the error fields.
            MixpanelPropertiesBuilder.AppendExceptionProperties(props, ex);

            AddMixPanelTrackingEvent("error_popup_shown", props);
        }

        /// <summary>
        /// Resolves the exception's result code and code type to an error code and title through
        /// USBErrorCodes. Exception details are then appended the same way as for popup errors.
        /// </summary>
        public void TrackUSBCommandError(USBCommandException exception)
        {
            var errorInfo = USBErrorCodes.GetErrorInfo(exception.resultCode, exception.errorCodeType);

            var props = new Dictionary<string, object>
            {
                {"usb_error_code", errorInfo.errorCode.ToString("D")},
                {"usb_error_title", errorInfo.title}
            };

            MixpanelPropertiesBuilder.AppendExceptionProperties(props, exception);

            AddMixPanelTrackingEvent("usb_command_error", props);
        }

        /// <summary>
        /// error_url is added only when the URL is not null, empty or whitespace.
        /// </summary>
        public void TrackErrorMessageButtonPressed(string errorCode, string buttonType, string errorUrl = null)
        {
            var props = new Dictionary<string, object>
            {
                { "error_code", errorCode },
                { "button_type", buttonType },
            };

            if (!string.IsNullOrWhiteSpace(errorUrl))
            {
                props.Add("error_url", errorUrl);
            }

            AddMixPanelTrackingEvent("error_popup_button_pressed", props);
        }

        /// <summary>
        /// Only the length of the new display name is sent, not the name itself.
        /// </summary>
        public void TrackDeviceRenamed(IJalvorixDevice device)
        {
            AddMixPanelTrackingEvent(
                "device_renamed",
                new Dictionary<string, object>
                {
                    { "name_length",  device.DisplayName.Length },
                    { "device", device.InputDevice.ToMixpanelFormat() },
                    { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
                });
        }

        /// <summary>
        /// asset_type uses the AssetType of an RmpAsset and otherwise falls back to the runtime
        /// type name. Exception details come from the innermost exception via GetBaseException. A
        /// null error passes null to AppendExceptionProperties.
        /// </summary>
        public void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error)
        {
            var props = new Dictionary<string, object>
            {
                { "asset_type", (assetBase as RmpAsset)?.AssetType.ToString() ?? assetBase.GetType().Name }
            };
            MixpanelPropertiesBuilder.AppendExceptionProperties(props, error?.GetBaseException());
            AddMixPanelTrackingEvent("sync_error", props);
        }

        /// <summary>
        /// Sampled like export option changes. The boolean result is sent as the string "SUCCESS"
        /// or "ERROR".
        /// </summary>
        public void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult)
        {
            AddMixPanelTrackingEvent(
                "sync_time_taken",
                new Dictionary<string, object>
                {
                    {"sync_duration_in_milliseconds", timeTakenInMillis},
                    {"sync_operation", syncOperation},
                    {"sync_result", syncResult ? "SUCCESS" : "ERROR"}
                },
                sampledEvent: true);
        }

        #endregion

        #region BlGlobalMetrics


        /// <summary>
        /// The raw query text and the result count are sent with the formatted library type.
        /// </summary>
        public void TrackLibraryTextSearchUsed(string query, int resultAmount, LibraryType libraryType)
        {
            AddMixPanelTrackingEvent(
                "library_text_search_used",
                new Dictionary<string, object>
                {
                    { "search_type", libraryType.ToMixpanelFormat() },
                    { "query", query },
                    { "result_amount", resultAmount },
                });
        }

        public void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName, LibraryType libraryType)
        {
            AddMixPanelTrackingEvent(
                    "library_search_filter_changed",
                    new Dictionary<string, object>
                {
                        { "search_type", libraryType.ToMixpanelFormat() },
                        { "toggle_state", toggledOn },
                        { "filter_category", filterCategory },
                        { "filter_name", filterName },
                });
        }

        /// <summary>
        /// Properties come from the asset metadata through the builder. The library type key is
        /// added only when the string is non-null.
        /// </summary>
        public void TrackLibraryAssetViewed(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData, string libraryType)
        {
            var props = MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData);
            if (libraryType is not null)
            {
                props.Add("motion_library_asset_type", libraryType);
            }
            AddMixPanelTrackingEvent("library_asset_viewed", props);
        }

        public void TrackLibraryAssetDownloaded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent(
                    "library_asset_downloaded",
                    MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        public void TrackMotionLibraryPublisherPageViewed(string publisher)
        {
            AddMixPanelTrackingEvent(
                    "motion_library_publisher_page_viewed",
                    new Dictionary<string, object>
                {
                        { "publisher", publisher }
                });
        }

        public void TrackMotionLibraryCategoryViewed(string category)
        {
            AddMixPanelTrackingEvent(
                    "motion_library_category_viewed",
                    new Dictionary<string, object>
                {
                        { "category", category }
                });
        }

        public void TrackCartItemAdded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent(
                    "cart_item_added",
                    MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        public void TrackCartItemRemoved(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent(
                    "cart_item_removed",
                    MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        /// <summary>
        /// Sends one summary event first, then one motion_library_asset_purchased event per item in
        /// list order. An empty list sends only the summary, with count 0.
        /// </summary>
        public void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice)
        {
            var props = new Dictionary<string, object>
            {
                {"count", purchasedItems.Count},
                {"total_price", totalPrice},
            };
            AddMixPanelTrackingEvent("cart_items_purchased", props);
            foreach (var item in purchasedItems)
            {
                TrackMotionLibraryAssetPurchased(item.molibAssetMetaData);
            }
        }

        private void TrackMotionLibraryAssetPurchased(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent(
                    "motion_library_asset_purchased",
                    MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }
        #endregion

        #region BlLiveProductionMetrics

        /// <summary>
        /// Live production metrics skip PrepareInputPropertiesDict, so the given properties are
        /// serialized as they are, with no base, context or device properties. A null dictionary
        /// serializes to "null". The send Task is returned so the caller can await it.
        /// </summary>
        public Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties)
        {
            return AddMixPanelTrackingEvent(eventName, eventProperties, isLpm: true);
        }

        #endregion

        /// <summary>
        /// Throws InvalidOperationException only when the left device is neither kind of left glove
        /// and the right device is neither kind of right glove. Otherwise it logs a warning and
        /// sends both gloves' identities. A glove counts as integrated when it has a parent device.
        /// </summary>
        public void TrackSmartgloveInvalidPair(IJalvorixDevice leftSg, IJalvorixDevice rightSg)
        {
            if (leftSg.InputDevice != InputDevices.Smartgloves_Left
            && rightSg.InputDevice != InputDevices.Smartgloves_Right
            && leftSg.InputDevice != InputDevices.Smartgloves_Left_Lite
            && rightSg.InputDevice != InputDevices.Smartgloves_Right_Lite)
            {
                throw new InvalidOperationException("Devices are not Smartgloves");
            }

            _logger.Warning("Invalid Smartglove pair detected! {LeftSmartglove} - {RightSmartglove}", leftSg.LogInfo, rightSg.LogInfo);
            AddMixPanelTrackingEvent("invalid_smartglove_pair",
                new Dictionary<string, object>
                {
                    { "smartglove_left_id", leftSg.HubCpuID },
                    { "smartglove_left_hub_firmware", leftSg.CurrentHubVersion.ToString() },
                    { "smartglove_left_prod_assembly", leftSg.HubProductionAssemblyNumber },
                    { "smartglove_left_hub_id", leftSg.DeviceID },
                    { "smartglove_left_serial_number", leftSg.HubSerialNumber },
                    { "smartglove_left_integrated_glove", leftSg.ParentDevice != null },

                    { "smartglove_right_id", rightSg.HubCpuID },
                    { "smartglove_right_hub_firmware", rightSg.CurrentHubVersion.ToString() },
                    { "smartglove_right_prod_assembly", rightSg.HubProductionAssemblyNumber },
                    { "smartglove_right_hub_id", rightSg.DeviceID },
                    { "smartglove_right_serial_number", rightSg.HubSerialNumber },
                    { "smartglove_right_integrated_glove", rightSg.ParentDevice != null },
                }
            );
        }


        #region Retargeting Events

        /// <summary>
        /// Success is derived from the failure reason alone: null, empty or whitespace means
        /// succeeded, and failure_reason is then omitted.
        /// </summary>
        public void TrackCharacterImportAttempted(int fileSizeMb, int filePolygonCount, string bonemapFormat, bool hasTexture, string failureReason = null)
        {
            var importSucceeded = string.IsNullOrWhiteSpace(failureReason);

            var properties = new Dictionary<string, object>
            {
                { "import_succeeded", importSucceeded },
                { "file_size_mb", fileSizeMb },
                { "file_polygon_count", filePolygonCount },
                { "bonemap_format", bonemapFormat },
                { "has_texture", hasTexture },
            };

            if (!importSucceeded)
            {
                properties.Add("failure_reason", failureReason);
            }

            AddMixPanelTrackingEvent("character_import_attempt", properties);
        }

        /// <summary>
        /// Sends the formatted option with its new enabled state.
        /// </summary>
        public void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled)
        {
            var properties = new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "enabled", enabled },
            };

            AddMixPanelTrackingEvent("retargeting_option_updated", properties);
        }

        /// <summary>
        /// The float overload sends the value unconverted. The Vector3 and Enum overloads below
        /// send strings instead.
        /// </summary>
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value)
        {
            var properties = new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "value", value },
            };

            AddMixPanelTrackingEvent("retargeting_option_configured", properties);
        }

        /// <summary>
        /// System.Numerics.Vector3.ToString gives the "&lt;x, y, z&gt;" form, and its number
        /// formatting follows the current culture.
        /// </summary>
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, Vector3 value)
        {
            var properties = new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "value", value.ToString() },
            };

            AddMixPanelTrackingEvent("retargeting_option_configured", properties);
        }

        /// <summary>
        /// Enum.ToString gives the member name, or a number when the value matches no named member.
        /// </summary>
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, Enum value)
        {
            var properties = new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "value", value.ToString() },
            };

            AddMixPanelTrackingEvent("retargeting_option_configured", properties);
        }

        /// <summary>
        /// Both guids go in unconverted and are serialized by Json.NET.
        /// </summary>
        public void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid)
        {
            var properties = new Dictionary<string, object>
            {
                { "actor_guid", actorGuid },
                { "character_guid", characterGuid },
            };

            AddMixPanelTrackingEvent("actor_character_retargeted", properties);
        }

        #endregion

        /// <summary>
        /// Sends the formatted entity type and transform type.
        /// </summary>
        public void TrackEntityTransformChanged(EntityType entityType, TransformType transformType)
        {
            var properties = new Dictionary<string, object>
            {
                { "entity_type", entityType.ToMixpanelFormat() },
                { "transform_type", transformType.ToMixpanelFormat() },
            };

            AddMixPanelTrackingEvent("entity_transform_changed", properties);
        }

        /// <summary>
        /// The page name comes from the page's MixpanelName, and the modal name from the panel
        /// identity.
        /// </summary>
        public void TrackPaginatedModalShown(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
            var properties = new Dictionary<string, object>
            {
                { "modal_name", panel.ToMixpanelFormat() },
                { "page_name", page.MixpanelName }
            };

            AddMixPanelTrackingEvent("paginated_modal_shown", properties);
        }

        /// <summary>
        /// Adds the URL that the clicked page's GetUrl returns.
        /// </summary>
        public void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
            var properties = new Dictionary<string, object>
            {
                { "modal_name", panel.ToMixpanelFormat() },
                { "page_name", page.MixpanelName },
                { "button_url", page.GetUrl() },
            };

            AddMixPanelTrackingEvent("paginated_modal_button_clicked", properties);
        }

        /// <summary>
        /// The page numbers are sent as given, alongside the new page's name.
        /// </summary>
        public void TrackPaginatedModalPageChanged(FloatingPanelIdentity panel, PaginatedModalPage newPage, int fromPageNumber, int toPageNumber)
        {
            var properties = new Dictionary<string, object>
            {
                { "modal_name", panel.ToMixpanelFormat() },
                { "page_name", newPage.MixpanelName },
                { "page_from", fromPageNumber },
                { "page_to", toPageNumber }
            };

            AddMixPanelTrackingEvent("paginated_modal_page_changed", properties);
        }

        /// <summary>
        /// The coil setting events below each send a single boolean or a centimetre value as given.
        /// </summary>
        public void TrackCoilProUseCustomHeightToggled(bool useCustomHeight)
        {
            AddMixPanelTrackingEvent("coil_pro_use_custom_height_toggled", new Dictionary<string, object>
            {
                { "enabled", useCustomHeight },
            });
        }

        public void TrackCoilProCustomHeightValueChanged(float customHeightValueCm)
        {
            AddMixPanelTrackingEvent("coil_pro_custom_height_value_changed", new Dictionary<string, object>
            {
                { "height_cm", customHeightValueCm },
            });
        }

        public void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible)
        {
            AddMixPanelTrackingEvent("coil_pro_capture_space_visibility_toggled", new Dictionary<string, object>
            {
                { "visible", isVisible },
            });
        }

        public void TrackCoilProCeilingMountedToggled(bool isCeilingMounted)
        {
            AddMixPanelTrackingEvent("coil_pro_ceiling_mounted_toggled", new Dictionary<string, object>
            {
                { "ceiling_mounted", isCeilingMounted },
            });
        }
        
        public void TrackCoilProResidualVolumeVisibilityChanged(bool isVisible)
        {
            AddMixPanelTrackingEvent("coil_pro_residual_volume_visibility_changed", new Dictionary<string, object>
            {
                { "visible", isVisible },
            });
        }

        /// <summary>
        /// The face events identify the device both by its formatted input device kind and by its
        /// DeviceID.
        /// </summary>
        public void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_filter_toggled", new Dictionary<string, object>
            {
                { "filter_type", faceFilter.ToMixpanelFormat()},
                { "enabled", enabled },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_id", device.DeviceID },
            });
        }

        /// <summary>
        /// Both modifier values are rounded to two decimals as strings with
        /// MIXPANEL_FLOAT_TO_STRING, so 0.456 becomes "0.46".
        /// </summary>
        public void TrackFaceModifierValueChanged(ActorFaceModifiers faceModifier, float valueFrom, float valueTo, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_modifier_value_changed", new Dictionary<string, object>
            {
                { "modifier_type", faceModifier.ToMixpanelFormat()},
                { "changed_from", valueFrom.ToString(MIXPANEL_FLOAT_TO_STRING) },
                { "changed_to", valueTo.ToString(MIXPANEL_FLOAT_TO_STRING) },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_id", device.DeviceID },
            });
        }

        public void TrackAllFaceFilterValuesReset(IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_all_face_modifiers_reset", new Dictionary<string, object>
            {
                { "device_id", device.DeviceID },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
            });
        }

        public void TrackFaceFilterValuesReset(ActorFaceFilters faceFilter, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_modifiers_reset", new Dictionary<string, object>
            {
                { "filter_type", faceFilter.ToMixpanelFormat()},
                { "device_id", device.DeviceID },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
            });
        }

        /// <summary>
        /// The new setting value is sent as the caller's string, with only the setting name
        /// formatted.
        /// </summary>
        public void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue)
        {
            AddMixPanelTrackingEvent("studio_settings_changed", new Dictionary<string, object>
            {
                { "setting", setting.ToMixpanelFormat() },
                { "changed_to", newSettingsValue }
            });
        }

        /// <summary>
        /// Sends the formatted change type.
        /// </summary>
        public void TrackMocopiPortChanged(UpdateType changeType)
        {
            AddMixPanelTrackingEvent("mocopi_ports_changed", new Dictionary<string, object>
            {
                { "change_type", changeType.ToMixpanelFormat() },
            });
        }

        /// <summary>
        /// The shown and clicked popup events send only the formatted popup identity.
        /// </summary>
        public void TrackGenericPopupShown(GenericPopups popup)
        {
            AddMixPanelTrackingEvent("generic_popup_shown", new Dictionary<string, object>
            {
                { "popup", popup.ToMixpanelFormat() },
            });
        }

        public void TrackGenericPopupButtonClicked(GenericPopups popup)
        {
            AddMixPanelTrackingEvent("generic_popup_button_clicked", new Dictionary<string, object>
            {
                { "popup", popup.ToMixpanelFormat() },
            });
        }

        /// <summary>
        /// The preset added, edited and deleted events send only the formatted preset type.
        /// </summary>
        public void TrackPresetAdded(StudioPresetType type)
        {
            AddMixPanelTrackingEvent("preset_added", new Dictionary<string, object>
            {
                { "preset_type", type.ToMixpanelFormat() },
            });
        }

        public void TrackPresetEdited(StudioPresetType type)
        {
            AddMixPanelTrackingEvent("preset_edited", new Dictionary<string, object>
            {
                { "preset_type", type.ToMixpanelFormat() },
            });
        }

        public void TrackPresetDeleted(StudioPresetType type)
        {
            AddMixPanelTrackingEvent("preset_deleted", new Dictionary<string, object>
            {
                { "preset_type", type.ToMixpanelFormat() },
            });
        }

        /// <summary>
        /// custom_preset mirrors CanBeModified, and preset_name is added only when it is false.
        /// </summary>
        public void TrackPresetApplied(IStudioPreset preset)
        {
            var props = new Dictionary<string, object>
            {
                { "preset_type", preset.PresetType.ToMixpanelFormat() },
                { "custom_preset", preset.CanBeModified },
            };

            // Only default presets get their name added,
            // custom preset names would bloat the data set
            if (!preset.CanBeModified)
            {
                props.Add("preset_name", preset.PresetName);
            }

            AddMixPanelTrackingEvent("preset_applied", props);
        }

        /// <summary>
        /// The versions are converted with ToString before sending. The cancelled and skipped
        /// events below send the same fields except update_succeeded.
        /// </summary>
        public void TrackStudioUpdateAttempt(IVersionInfo newVersionInfo, Version currentVersion, bool succeeded, StudioUpdateManager.UpdateSource source)
        {
            var props = new Dictionary<string, object>();
            props.Add("new_version", newVersionInfo.Version.ToString());
            props.Add("new_version_type", newVersionInfo.UpdateType.ToMixpanelFormat());
            props.Add("current_version", currentVersion.ToString());
            props.Add("update_succeeded", succeeded);
            props.Add("update_source", source.ToMixpanelFormat());

            AddMixPanelTrackingEvent("studio_update_attempt", props);
        }

        public void TrackStudioUpdateAttemptCancelled(IVersionInfo newVersionInfo, Version currentVersion, StudioUpdateManager.UpdateSource source)
        {
            var props = new Dictionary<string, object>
            {
                { "new_version", newVersionInfo.Version.ToString() },
                { "new_version_type", newVersionInfo.UpdateType.ToMixpanelFormat() },
                { "current_version", currentVersion.ToString() },
                { "update_source", source.ToMixpanelFormat() },
            };

            AddMixPanelTrackingEvent("studio_update_attempt_cancelled", props);
        }

        public void TrackStudioUpdateSkipped(IVersionInfo newVersionInfo, Version currentVersion, StudioUpdateManager.UpdateSource source)
        {
            var props = new Dictionary<string, object>
            {
                { "new_version", newVersionInfo.Version.ToString() },
                { "new_version_type", newVersionInfo.UpdateType.ToMixpanelFormat() },
                { "current_version", currentVersion.ToString() },
                { "update_source", source.ToMixpanelFormat() },
            };

            AddMixPanelTrackingEvent("studio_update_skipped", props);
        }
        
        /// <summary>
        /// Single exit point for all events. It applies sampling, builds the property set for
        /// regular events, serializes it, and hands the input to the publisher. The returned Task
        /// is the publisher's, or an already completed task when a sampled event is dropped.
        /// </summary>
        private Task AddMixPanelTrackingEvent(string eventName, Dictionary<string, object> props = null, bool isLpm = false, bool sampledEvent = false)
        {
            if (sampledEvent) 
            {
                // Random.Next(0, 100) returns 0 to 99. With SAMPLED_EVENT_PERCENTAGE at 10, draws
                // 0 through 10 return without sending, so 11 of the 100 possible draws drop the
                // event.
                var value = _random.Next(0, 100);
                if (value <= SAMPLED_EVENT_PERCENTAGE) {
                    return Task.CompletedTask;
                }
            }

            // Live production events keep their properties as given. All other events are rebuilt
            // on top of the base and context sets.
            if (!isLpm)
            {
                props = PrepareInputPropertiesDict(props);
            }
            
            // The distinct id is fetched for each event. Serialization happens here synchronously,
            // so later changes a caller makes to its dictionary do not affect what is sent.
            var rmpInput = new RmpMixpanelInput
            {
                event_name = eventName,
                is_lpm = isLpm,
                distinct_id = StudioRuntimeUnity.GetMixpanelDistinctId(),
                client_id = _clientID,
                event_properties = Newtonsoft.Json.JsonConvert.SerializeObject(props)
            };
            return StudioRuntimeUnity.mixpanelEventPublisher.SendMixPanelEvent(rmpInput);
        }

        /// <summary>
        /// Builds a fresh dictionary for each event. It starts from a copy of _baseProps, then adds
        /// the current context and connected-device properties, then the event's own properties.
        /// The event's properties go through TryAddProperty, so any collision with an earlier key
        /// is settled by that helper rather than by overwriting here.
        /// </summary>
        private Dictionary<string, object> PrepareInputPropertiesDict(Dictionary<string, object> extraProps = null)
        {
            // Copying keeps per-event additions out of the shared base set, so one event's
            // properties never appear in later events.
            var props = new Dictionary<string, object>(_baseProps);
            MixpanelPropertiesBuilder.AppendBaseContextProperties(props);
            MixpanelPropertiesBuilder.AppendConnectedDevicesProperties(props);

            if (extraProps != null)
            {
                foreach (var keyValue in extraProps)
                {
                    MixpanelPropertiesBuilder.TryAddProperty(props, keyValue.Key, keyValue.Value);
                }
            }

            return props;
        }
    }
}
