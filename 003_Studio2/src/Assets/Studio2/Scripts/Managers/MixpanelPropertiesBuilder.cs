/*
 * Builds the property dictionaries attached to Mixpanel analytics events: platform and session
 * context, connected hardware, exception details, scene and clip counts, glove sensor statistics,
 * actor and face filter states, and motion library asset metadata. The Append methods write into a
 * caller-owned Dictionary<string, object> through TryAddProperty, so a key that is added twice
 * keeps its first value and logs an error naming the calling member. The Get methods return new
 * dictionaries or key/value lists that the caller merges into an event. The counting helpers share
 * the AddOne/AddCount accumulators and the KEY_ constants, and GetEntityTypeCount feeds every
 * GetMixpanelWorldData overload.
 */
using JalvorixSession.models;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Connection;
using Entities.Extensions;
using Entities.Persistence;
using EntityTypes;
using Serilog;
using ILogger = Serilog.ILogger;
using StudioRuntimes.FileAPI.Team;
using BaseLayer = Entities.Animation.Layers.BaseLayer;
using AnimationClip = Entities.Animation.AnimationClip;
using Assets.Studio2.Scripts.UI;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation.Constraints;
using Entities.Helper;
using EntityTypes.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Numerics = System.Numerics;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Stateless apart from the shared logger, so every method is a pure builder or an extension
    /// over an existing dictionary or entity.
    /// </summary>
    public static class MixpanelPropertiesBuilder
    {
        #region Platform
        /// <summary>
        /// Adds application, operating system, locale, display and machine identification values;
        /// every key goes through TryAddProperty, so calling this twice on the same dictionary logs
        /// one error per key.
        /// </summary>
        public static void AppendPlatformProperties(Dictionary<string, object> baseProps, SystemInfo systemInfo)
        {
            TryAddProperty(baseProps, "$app_build_number", BuildVersionFileReader.Version.Revision.ToString());
            TryAddProperty(baseProps, "$app_version", BuildVersionFileReader.Version.ToString(3));
            // Keeps the text before the first space as the OS name, with the full string kept as
            // the OS version on the next line: "Windows 11" gives "Windows".
            TryAddProperty(baseProps, "$os", systemInfo.OperatingSystem.Substring(0, systemInfo.OperatingSystem.IndexOf(" ", StringComparison.Ordinal)));
            TryAddProperty(baseProps, "$os_version", systemInfo.OperatingSystem);
            // Region and language come from the process's current culture settings, not from
            // anything on systemInfo.
            TryAddProperty(baseProps, "mp_country_code", System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName);
            TryAddProperty(baseProps, "$screen_height", systemInfo.CurrentResolutionHeight);
            TryAddProperty(baseProps, "$screen_width", systemInfo.CurrentResolutionWidth);
            TryAddProperty(baseProps, "$screen_dpi", systemInfo.Dpi);
            TryAddProperty(baseProps, "mp_lib", "unity");
            TryAddProperty(baseProps, "os_language", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            TryAddProperty(baseProps, "mac_address", NetworkHelper.GetMostReliableMAC());
        }
        #endregion
        #region Base Context

        /// <summary>
        /// Base context properties that can be added to any event.
        /// </summary>
        public static void AppendBaseContextProperties(Dictionary<string, object> baseProps)
        {
            // The creation time is sent as a string of Unix milliseconds in UTC.
            TryAddProperty(baseProps, "created_at", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            // Values reached through ?. may be null, and TryAdd still stores the key with a null
            // value, so the key is present even when the manager, user or context is absent.
            TryAddProperty(baseProps, "online", StudioRuntimeUnity.internetConnectivityManager?.hasInternetConnectivity);
            TryAddProperty(baseProps, "team_id", StudioRuntimeUnity.selectedTeamId);
            TryAddProperty(baseProps, "team_role", StudioRuntimeUnity.activeUser?.role.ToMixpanelFormat());
            TryAddProperty(baseProps, "team_plan", StudioRuntimeUnity.s_CommercialManager?.GetSelectedTeamEntitlementsOrDefault()?.PlanType.ToMixpanelFormat());
            TryAddProperty(baseProps, "active_scene_id", StudioRuntimeUnity.activeSceneId);
            TryAddProperty(baseProps, "ui_context", StudioUIManager.uiContextManager?.uiContext?.Value.ToMixpanelFormat());
        }
        #endregion
        #region ConnectedDevices
        public static void AppendConnectedDevicesProperties(Dictionary<string, object> baseProps)
        {
            // With no device manager, or with no devices, none of the device keys are added at
            // all, instead of zero counts being added.
            if (StudioRuntimeUnity.JalvorixDeviceManager == null || !StudioRuntimeUnity.JalvorixDeviceManager.HasAnyDevices)
            {
                return;
            }

            // USB and Wi-Fi are counted independently over the top-level devices only, so a device
            // that reports both connections is counted in both totals.
            TryAddProperty(baseProps, "connected_device_count_usb",
                StudioRuntimeUnity.JalvorixDeviceManager.Devices.Where(x => x.IsUSBConnected).Count());
            TryAddProperty(baseProps, "connected_device_count_wifi",
                StudioRuntimeUnity.JalvorixDeviceManager.Devices.Where(x => x.IsWiFiConnected).Count());
            // Keyed by hub CPU ID, so the same hub reached twice, either as a top-level device or
            // as a child, is recorded once.
            Dictionary<string, Dictionary<string, string>> connectedDevicesId = new();
            // Set of device descriptions, so several devices of one kind add a single entry.
            HashSet<string> inputDeviceTypes = new();

            foreach (var device in StudioRuntimeUnity.JalvorixDeviceManager.Devices)
            {
                AddConnectedDevice(device, ref connectedDevicesId, ref inputDeviceTypes);
                // Only one level of children is walked; children of children are not visited.
                foreach (var child in device.ChildDevices)
                {
                    AddConnectedDevice(child, ref connectedDevicesId, ref inputDeviceTypes);
                }
            }

            TryAddProperty(baseProps, "connected_device_ids", connectedDevicesId);
            TryAddProperty(baseProps, "connected_device_types", inputDeviceTypes);
        }

        /// <summary>
        /// Adds one device's identity record and its description to the two accumulators. A null
        /// device, or one whose hub CPU ID is blank or already recorded, adds nothing to either
        /// collection.
        /// </summary>
        private static void AddConnectedDevice(this IJalvorixDevice device,
            ref Dictionary<string, Dictionary<string, string>> connectedDevices,
            ref HashSet<string> inputDevices)
        {
            if (device == null)
            {
                return;
            }

            var hubCpuId = device.HubCpuID;
            if (string.IsNullOrWhiteSpace(hubCpuId) || connectedDevices.ContainsKey(hubCpuId))
            {
                return;
            }

            // The record mixes lowercased enum names for device and type with the raw device ID
            // and hub serial number.
            connectedDevices.Add(hubCpuId, new Dictionary<string, string>()
            {
                { "device", device.InputDevice.ToMixpanelFormat() },
                { "device_type", device.InputDeviceType.ToMixpanelFormat() },
                { "device_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber }
            });

            // The type set uses the enum's description, not the lowercased name used for "device"
            // above.
            inputDevices.Add(device.InputDevice.GetDescription());
        }
        #endregion
        #region Formatting
        /// <summary>
        /// Lowercases the enum member's name: a value named TEAM_ADMIN becomes "team_admin". A null
        /// enum yields null, which callers pass on as a null property value.
        /// </summary>
        public static string ToMixpanelFormat(this Enum enumValue)
        {
            if (enumValue == null)
            {
                return null;
            }

            return enumValue.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Not an extension method, so it is called as
        /// MixpanelPropertiesBuilder.ToMixpanelFormat(text); snake-casing is delegated to
        /// StringUtils.
        /// </summary>
        public static string ToMixpanelFormat(string str)
        {
            return StringUtils.ToSnakeCase(str);
        }
        #endregion
        #region Error Handling

        /// <summary>
        /// Shared by all property additions to report duplicate keys.
        /// </summary>
        private static ILogger s_logger = Logger.GetLogger();

        /// <summary>
        /// This will add key value pair to the message props dictionary.
        /// If it fails to do so it will log an Error with the provided information.
        /// </summary>
        public static void TryAddProperty(this Dictionary<string, object> props, string name, object value, [CallerMemberName] string memberName = null, [CallerFilePath] string sourceFilePath = null, [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Dictionary.TryAdd leaves an existing value untouched and returns false, so the first
            // value written for a key wins. The caller attributes are filled in by the compiler at
            // each call site, which lets the log point at the line that tried to add the
            // duplicate.
            bool added = props.TryAdd(name, value);

            if (!added)
            {
                s_logger.WithSourceInfo(memberName, sourceFilePath, sourceLineNumber).Error(
                    $"[TryAddMixpanelProperty] Property with key '{name}' already exists - " +
                    $"ensure all event property keys are unique!");
            }
        }


        /// <summary>
        /// A null exception adds nothing. An AggregateException adds its own type and message, then
        /// type, message and up to two leading and two trailing stack lines for each flattened
        /// inner exception. Any other exception adds up to five leading and five trailing stack
        /// lines under the "exception" prefix.
        /// </summary>
        public static void AppendExceptionProperties(this Dictionary<string, object> props, Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            const int STACKTRACE_LINES_TO_TRACK = 5;
                
            if (exception is AggregateException aggregateException)
            {
                TryAddProperty(props, "exception_type", exception.GetType().Name);
                TryAddProperty(props, "exception_message", exception.Message);
                
                // Flatten unwraps nested AggregateExceptions, so every leaf exception gets its own
                // numbered prefix.
                var innerExceptions = aggregateException.Flatten().InnerExceptions;
                for (var index = 0; index < innerExceptions.Count; index++)
                {
                    var innerException = innerExceptions[index];
                    // Inner exceptions are numbered from 01 with two digits: the third one writes
                    // keys such as "aggregate_exception_03_type" and
                    // "aggregate_exception_03_stacktrace_01".
                    AppStackTrace(props, innerException, $"aggregate_exception_{index+1:D2}", maxLinesTorTrack: 2);
                }
            }
            else
            {
                // The default prefix "exception" reuses the same type and message keys as the
                // aggregate branch, which is why the two branches are exclusive.
                AppStackTrace(props, exception, maxLinesTorTrack: STACKTRACE_LINES_TO_TRACK);
            }
        }

        /// <summary>
        /// Writes "{prefix}_type", "{prefix}_message" and numbered stack lines, where the number is
        /// the 1-based position of the line in the split stack trace. Lines in the middle of a long
        /// trace are dropped.
        /// </summary>
        private static void AppStackTrace(Dictionary<string, object> props, Exception exception, string prefix = "exception", int maxLinesTorTrack = 5)
        {
            // Add exception type and message
            TryAddProperty(props, $"{prefix}_type", exception.GetType().Name);
            // An exception with no stack trace, such as one that was never thrown, stops after
            // these two keys.
            TryAddProperty(props, $"{prefix}_message", exception.Message);

            // Add stacktrace lines
            if (exception.StackTrace != null)
            {
                // Splits on all three newline styles and drops blank entries, so the numbering
                // counts only non-empty lines.
                string[] stacktraceLines = exception.StackTrace.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                // First lines
                var firstLinesToTrack = Math.Min(maxLinesTorTrack, stacktraceLines.Length);
                // With maxLinesTorTrack 5, the first lines become _stacktrace_01 to
                // _stacktrace_05.
                for (int i = 0; i < firstLinesToTrack; i++)
                {
                    TryAddProperty(props, $"{prefix}_stacktrace_{i + 1:D2}", stacktraceLines[i]);
                }

                // Last lines
                if (stacktraceLines.Length > firstLinesToTrack) // Ensure we have enough lines left to add
                {
                    // Only lines not already taken by the first block are eligible, so the two
                    // blocks never overlap. For 12 lines, the keys are 01–05 and 08–12; for 7
                    // lines, the keys are 01–05 plus 06 and 07.
                    var lastLinesToTrack = Math.Min(maxLinesTorTrack, stacktraceLines.Length - firstLinesToTrack);
                    for (int i = 0; i < lastLinesToTrack; i++)
                    {
                        var line = stacktraceLines.Length - i; // Last line is the highest index
                        TryAddProperty(props, $"{prefix}_stacktrace_{line:D2}", stacktraceLines[line-1]);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Counts devices by display name and by type name over the unique live input components,
        /// and counts actors, retargeted characters and CoilPro actors over the currently exposed
        /// entities. Entity kinds that were never counted default to 0.
        /// </summary>
        public static MixpanelWorldData GetMixpanelWorldData(this Entities.Persistence.IWorld.IWorldOfEntities world,
            ExposedEntityOptions options = null)
        {
            var inputComponents = world.GetUniqueLiveInputComponents(options).ToList();
            var exposedEntities = world.GetCurrentExposedEntities(options);
            var entityCountDict = exposedEntities.GetEntityTypeCount();
            return new MixpanelWorldData()
            {
                DeviceCount = inputComponents.GetInputDeviceCount(),
                DeviceTypeCount = inputComponents.GetInputDeviceTypeCount(),
                ActorsCount = entityCountDict.TryGetValue(KEY_ACTORS, out int actorCount) ? actorCount : 0,
                CharactersCount = entityCountDict.TryGetValue(KEY_RETARGED_CHARACTERS, out int retargeted) ? retargeted : 0,
                CoilActorsCount = entityCountDict.TryGetValue(KEY_COIL_ACTORS, out int coilActorCount) ? coilActorCount : 0
            };
        }

        /// <summary>
        /// Same result as the world overload, but computed over the clips that have exposed
        /// entities. Device counts are summed across those clips, so a device that appears in three
        /// clips counts 3. The clip player is passed on so that CoilPro attachment is checked
        /// through it.
        /// </summary>
        public static MixpanelWorldData GetMixpanelWorldData(this IClipPlayer clipPlayer,
            ExposedEntityOptions options = null)
        {
            var clips = clipPlayer.GetClips().Where(clip => clip.HasClipExposedEntities(options)).ToList();
            var inputDeviceCountDict = new Dictionary<string, int>();
            var inputDeviceTypeCountDict = new Dictionary<string, int>();
            foreach (var inputComponent in clips.SelectMany(clip => clip.GetUniqueLiveInputComponents()))
            {
                inputDeviceCountDict.AddOne(inputComponent.GetInputDeviceDisplayName());
                inputDeviceTypeCountDict.AddOne(inputComponent.GetInputDeviceTypeDisplayName());
            }
            var entityCountDict = clips.GetClipEntities().GetEntityTypeCount(clipPlayer);
            return new MixpanelWorldData()
            {
                DeviceCount = inputDeviceCountDict,
                DeviceTypeCount = inputDeviceTypeCountDict,
                ActorsCount = entityCountDict.TryGetValue(KEY_ACTORS, out int actorCount) ? actorCount : 0,
                CharactersCount = entityCountDict.TryGetValue(KEY_RETARGED_CHARACTERS, out int retargeted) ? retargeted : 0,
                CoilActorsCount = entityCountDict.TryGetValue(KEY_COIL_ACTORS, out int coilActorCount) ? coilActorCount : 0
            };
        }

        /// <summary>The world data of one clip: its devices and the entity it animates.</summary>
        public static MixpanelWorldData GetMixpanelWorldData(this AnimationClip clip, ExposedEntityOptions options = null)
        {
            // The clip is counted only if it has exposed entities under the options; otherwise the
            // list is empty and every count comes back as an empty dictionary or 0.
            var clips = clip.HasClipExposedEntities(options) ? new List<AnimationClip> { clip } : new List<AnimationClip>();
            var inputDeviceCountDict = new Dictionary<string, int>();
            var inputDeviceTypeCountDict = new Dictionary<string, int>();
            foreach (var inputComponent in clips.SelectMany(c => c.GetUniqueLiveInputComponents()))
            {
                inputDeviceCountDict.AddOne(inputComponent.GetInputDeviceDisplayName());
                inputDeviceTypeCountDict.AddOne(inputComponent.GetInputDeviceTypeDisplayName());
            }
            // No clip player is passed here, so CoilPro attachment is read from each actor's
            // NewtonComponent directly.
            var entityCountDict = clips.GetClipEntities().GetEntityTypeCount();
            return new MixpanelWorldData()
            {
                DeviceCount = inputDeviceCountDict,
                DeviceTypeCount = inputDeviceTypeCountDict,
                ActorsCount = entityCountDict.TryGetValue(KEY_ACTORS, out int actorCount) ? actorCount : 0,
                CharactersCount = entityCountDict.TryGetValue(KEY_RETARGED_CHARACTERS, out int retargeted) ? retargeted : 0,
                CoilActorsCount = entityCountDict.TryGetValue(KEY_COIL_ACTORS, out int coilActorCount) ? coilActorCount : 0
            };
        }

        /// <summary>
        /// Throws when the clip has no CoilPro attached. Otherwise it returns glove statistics for
        /// each hand layer present, with keys prefixed "left_hand" or "right_hand". A clip with
        /// neither hand layer yields an empty list.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetCoilProStatistics(this ActorClip actorClip)
        {
            if (!actorClip.IsCoilProAttached(out _))
            {
                throw new InvalidOperationException($"{nameof(actorClip)} doesn't have a CoilPro");
            }
            var statistics = new List<KeyValuePair<string, object>>();
            if (actorClip.HasLeftHandLayer())
            {
                statistics.AddRange(GetSmartgloveStats(actorClip.GetLeftHandLayer(), "left_hand"));
            }

            if (actorClip.HasRightHandLayer())
            {
                statistics.AddRange(GetSmartgloveStats(actorClip.GetRightHandLayer(), "right_hand"));
            }

            return statistics;
        }

        /// <summary>
        /// Resolves the animatable component behind the layer's "Smartglove" target and its
        /// absolute-orientation MCU sensor, then gathers, in order, EMF residual min/max/avg,
        /// squared-distance min/max/avg, the saturation flag and the signal-lost flag. That gives
        /// eight pairs, such as "right_hand_emf_residual_min" through "right_hand_signal_lost".
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetSmartgloveStats(BaseLayer layer, string prefix)
        {
            var statistics = new List<KeyValuePair<string, object>>();
            // The target's component is cast directly to AnimatableComponent, so a target that
            // resolves to another component type throws InvalidCastException here.
            var animComponent = (AnimatableComponent)layer.GetAnimatableTarget("Smartglove").target.component;
            var mcuSensorComponent = animComponent.entity.GetComponent<SmartglovesComponent>().GetMCUComponentForSensorType((byte)SensorType.ABSOLUTE_ORIENTATION);
            statistics.AddRange(GetEmfResidualStats(animComponent, mcuSensorComponent, layer, prefix));
            statistics.AddRange(GetPositionStats(animComponent, mcuSensorComponent, layer, prefix));
            statistics.Add(GetEmfSaturation(animComponent, mcuSensorComponent, layer, prefix));
            statistics.Add(GetIsEmfSignalLost(animComponent, mcuSensorComponent, layer, prefix));

            return statistics;
        }

        /// <summary>
        /// Each stat helper builds the curve key as "Smartglove|" followed by the animation
        /// attribute path of the named sensor property, and looks it up among the layer's base
        /// curves.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetEmfResidualStats(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            var emfResidualPath =
                animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent,
                    "RelativeEmfResidual").ToString();
            
            return GetMinMaxAvgForFloatCurve((FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{emfResidualPath}"), $"{prefix}_emf_residual");
        }

        /// <summary>
        /// Distances are measured from the origin and kept squared, so a key at position (3, 4, 0)
        /// contributes 25, not 5.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetPositionStats(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            var positionPath =
                animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent,
                    "position").ToString();

            return GetMinMaxAvgDistance((Vector3Curve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{positionPath}"),
                Numerics.Vector3.Zero, $"{prefix}_distance_sq");
        }

        /// <summary>
        /// Returns true as soon as any key of the saturation curve reads true; an all-false curve
        /// yields false.
        /// </summary>
        private static KeyValuePair<string, object> GetEmfSaturation(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            var emfSaturatedPath =
                animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent,
                    "IsEMFSaturated").ToString();
            var emfSaturated =
                (FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{emfSaturatedPath}");
            // Key 0 is read before the loop, and the loop condition and the break both stop at the
            // first true value.
            var isEmfSaturated = emfSaturated.GetKeyBoolValue(0);
            for (var index = 1; !isEmfSaturated && index < emfSaturated.keyCount; index++)
            {
                isEmfSaturated = emfSaturated.GetKeyBoolValue(index);
                if (isEmfSaturated)
                {
                    break;
                }
            }
            return new KeyValuePair<string, object>($"{prefix}_emf_saturated", isEmfSaturated);
        }
        
        /// <summary>
        /// Lazily yields selector(curve, index) for indices 1 up to keyCount − 1; a curve with one
        /// key or none yields nothing.
        /// </summary>
        static IEnumerable<T> Select<T>(this FloatCurve floatCurve, Func<FloatCurve, int, T> selector) {
            var index = 1;
            while (index < floatCurve.keyCount) {
                yield return selector(floatCurve, index);
                index++;
            }
        }
        /// <summary>
        /// Reports "{prefix}_signal_lost" as true when any key visited by Select on the sensor's
        /// offline curve reads true.
        /// </summary>
        private static KeyValuePair<string, object> GetIsEmfSignalLost(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            var isOfflinePath =
                animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent,
                    "isOffline").ToString();
            var isEmfSignalLost =
                ((FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{isOfflinePath}")).Select((x, index) => x.GetKeyBoolValue(index))
                    .ToList().Any(lost => lost);
            return new KeyValuePair<string, object>($"{prefix}_signal_lost", isEmfSignalLost);
        }
        
        /// <summary>
        /// Starts min, max and the running sum at key 0, folds in the remaining keys, then divides
        /// the sum by the key count: keys 2, 5, 1 give min 1, max 5 and avg 8/3 ≈ 2.67.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetMinMaxAvgForFloatCurve(FloatCurve curve, string prefix)
        {
            var min = curve.GetKeyValue(0);
            var max = min;
            var avg = min;
            for (var index = 1; index < curve.keyCount; index++)
            {
                var value = curve.GetKeyValue(index);
                if (value > max)
                {
                    max = value;
                }

                if (value < min)
                {
                    min = value;
                }

                avg += value;
            }

            avg /= curve.keyCount;

            return new List<KeyValuePair<string, object>>()
            {
                new($"{prefix}_min", min),
                new($"{prefix}_max", max),
                new($"{prefix}_avg", avg)
            };
        }
        
        /// <summary>
        /// Same single pass as the float version, applied to the squared distance of each key from
        /// origin: keys at (1,0,0) and (0,3,0) give min 1, max 9 and avg 5.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetMinMaxAvgDistance(Vector3Curve curve, Numerics.Vector3 origin, string prefix)
        {
            var min = (origin - curve.GetKeyValue(0)).LengthSquared();
            var max = min;
            var avg = min;
            for (var index = 1; index < curve.keyCount; index++)
            {
                var value = (origin - curve.GetKeyValue(index)).LengthSquared();
                if (value > max)
                {
                    max = value;
                }

                if (value < min)
                {
                    min = value;
                }

                avg += value;
            }

            avg /= curve.keyCount;

            return new List<KeyValuePair<string, object>>()
            {
                new($"{prefix}_min", min),
                new($"{prefix}_max", max),
                new($"{prefix}_avg", avg)
            };
        }
        

        /// <summary>
        /// Counts only ACTOR and CHARACTER entities; all other types are ignored, and a key is
        /// absent rather than 0 when nothing matched. An actor adds to "actors", adds to
        /// "coil_actors" when a CoilPro is attached, and adds to "characters" when it is
        /// retargeted; a CHARACTER entity adds to "characters" on its own.
        /// </summary>
        private static Dictionary<string, int> GetEntityTypeCount(this IEnumerable<Entity> entities, IClipPlayer clipPlayer = null)
        {
            var entityCountDict = new Dictionary<string, int>();
            foreach (var entity in entities)
            {
                var entityType = entity.GetEntityType();
                switch (entityType)
                {
                    case EntityType.ACTOR:
                        entityCountDict.AddOne(KEY_ACTORS);
                        var newtonComponent = entity.GetComponent<NewtonComponent>();

                        // With a clip player, attachment is checked in the context of that player
                        // for this actor's Newton component; without one, the component is asked
                        // directly.
                        if (clipPlayer != null)
                        {
                            if (clipPlayer.IsCoilProAttached(out var _, newtonComponent))
                            {
                                entityCountDict.AddOne(KEY_COIL_ACTORS);
                            }
                        }
                        else
                        {
                            if (newtonComponent.IsCoilProAttached(out var _))
                            {
                                entityCountDict.AddOne(KEY_COIL_ACTORS);
                            }
                        }

                        if (entity.IsRetargetedToCharacter(out var _))
                        {
                            entityCountDict.AddOne(KEY_RETARGED_CHARACTERS);
                        }
                        break;
                    case EntityType.CHARACTER:
                        entityCountDict.AddOne(KEY_RETARGED_CHARACTERS);
                        break;
                }
            }

            return entityCountDict;
        }

        /// <summary>
        /// Sums per-clip device counts over every clip the player has, without the exposed-entity
        /// filter applied by GetMixpanelWorldData.
        /// </summary>
        public static Dictionary<string, int> GetInputDeviceCount(this IClipPlayer clipPlayer)
        {
            var inputDeviceCountDict = new Dictionary<string, int>();
            foreach (var clip in clipPlayer.GetClips())
            {
                // Each clip's counts are built separately and then added into the running total,
                // so equal names across clips accumulate.
                inputDeviceCountDict.MergeIntDictionaries(clip.GetUniqueLiveInputComponents().GetInputDeviceCount());
            }
            return inputDeviceCountDict;
        }

        /// <summary>
        /// Device display name to number of components reporting it: two components named
        /// "Smartsuit" give {"Smartsuit": 2}.
        /// </summary>
        private static Dictionary<string, int> GetInputDeviceCount(this List<BaseLiveInputComponent> inputComponents)
        {
            var inputDeviceCountDict = new Dictionary<string, int>();
            foreach (var inputComponent in inputComponents)
            {
                inputDeviceCountDict.AddOne(inputComponent.GetInputDeviceDisplayName());
            }

            return inputDeviceCountDict;
        }

        /// <summary>
        /// Same as GetInputDeviceCount, but keyed by device type display name.
        /// </summary>
        public static Dictionary<string, int> GetInputDeviceTypeCount(this IClipPlayer clipPlayer)
        {
            var inputDeviceTypeCountDict = new Dictionary<string, int>();
            foreach (var clip in clipPlayer.GetClips())
            {
                inputDeviceTypeCountDict.MergeIntDictionaries(clip.GetUniqueLiveInputComponents().GetInputDeviceTypeCount());
            }

            return inputDeviceTypeCountDict;
        }

        private static Dictionary<string, int> GetInputDeviceTypeCount(this List<BaseLiveInputComponent> inputComponents)
        {
            var inputDeviceTypeCountDict = new Dictionary<string, int>();
            foreach (var inputComponent in inputComponents)
            {
                inputDeviceTypeCountDict.AddOne(inputComponent.GetInputDeviceTypeDisplayName());
            }

            return inputDeviceTypeCountDict;
        }


        /// <summary>
        /// Increments the count for key, creating it at 1 on first sight.
        /// </summary>
        private static void AddOne(this Dictionary<string, int> countDict, string key)
        {
            countDict.AddCount(key, 1);
        }

        private static void AddCount(this Dictionary<string, int> countDict, string key, int value)
        {
            if (countDict.ContainsKey(key))
            {
                countDict[key] += value;
            }
            else
            {
                countDict.Add(key, value);
            }
        }

        /// <summary>
        /// Adds each count from mergeDict into baseDict in place: {a:1} merged with {a:2, b:1}
        /// becomes {a:3, b:1}. A null base throws; a null mergeDict leaves the base unchanged.
        /// </summary>
        public static void MergeIntDictionaries(this Dictionary<string, int> baseDict, Dictionary<string, int> mergeDict)
        {
            if (baseDict == null)
            {
                throw new ArgumentNullException(nameof(baseDict));
            }
            if (mergeDict == null)
            {
                return;
            }
            foreach (var keyValuePair in mergeDict)
            {
                if (baseDict.TryGetValue(keyValuePair.Key, out var value))
                {
                    baseDict[keyValuePair.Key] = keyValuePair.Value + value;
                }
                else
                {
                    baseDict.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// One "key: value" line per entry, each ending in a newline, in the dictionary's
        /// enumeration order; an empty dictionary gives "".
        /// </summary>
        public static string IntDictionaryToString(this Dictionary<string, int> dict)
        {
            var stringBuilder = "";
            foreach (var keyValuePair in dict)
            {
                stringBuilder += $"{keyValuePair.Key}: {keyValuePair.Value}\n";
            }

            return stringBuilder;
        }

        /// <summary>
        /// SYNC_EYES gives "filter_face_sync_eyes_enabled", so the key follows the enum member's
        /// name.
        /// </summary>
        public static string GetMixpanelPropertyName(this ActorFaceFilters filter)
        {
            return "filter_face_" + filter.ToMixpanelFormat() + "_enabled";
        }

        /// <summary>
        /// Maps four filters to their configuration flags. Any other enum member throws
        /// NotImplementedException, which GetActorClipFaceFilters hits whenever a face layer
        /// exists, because it visits every member.
        /// </summary>
        public static bool GetFaceFilterValue(this ActorFaceFilters filter, FaceCorrectionConfiguration config)
        {
            return filter switch
            {
                ActorFaceFilters.SYNC_EYES => config.IsApplyEyesSync,
                ActorFaceFilters.EXPRESSION_MODIFIERS => config.ApplyMultipliers,
                ActorFaceFilters.BLINK_RANGE => config.ApplyEyeBlinkRange,
                ActorFaceFilters.AUTO_CORRECTIONS => config.ApplyAutoCorrections,
                _ => throw new NotImplementedException(filter.ToString())
            };
        }

        public static Dictionary<string, bool> GetActorClipFilters(this ActorClip actorClip)
        {
            // The success result is ignored, so the out value is reported as is under
            // "locomotion_elevation_tracking".
            actorClip.TryGetIsSnapSpaceActive(out var isSnapSpaceActive);
            return new Dictionary<string, bool>()
            {
                { "locomotion", actorClip.IsLocomotionActive() },
                { "locomotion_elevation_tracking", isSnapSpaceActive },
                { "toebend", actorClip.IsToeBendActive() },
                { "treadmill", actorClip.IsTreadmillActive() }
            };
        }

        /// <summary>
        /// Count keys shared by GetEntityTypeCount and the GetMixpanelWorldData overloads, which
        /// read them back with a default of 0.
        /// </summary>
        private const string KEY_ACTORS = "actors";
        private const string KEY_RETARGED_CHARACTERS = "characters";
        private const string KEY_COIL_ACTORS = "coil_actors";

        /// <summary>
        /// Every face filter starts as false, so each "_enabled" key is present even for clips
        /// without a face layer. With a face layer, the flags are overwritten from the first
        /// FaceCaptureConstraint's configuration. When multipliers or blink range are on, a
        /// "_changed" dictionary holds only the values that differ from the defaults.
        /// </summary>
        public static Dictionary<string, object> GetActorClipFaceFilters(this IActorClip actorClip)
        {
            var faceFilters = new Dictionary<string, object>();
            foreach (ActorFaceFilters filter in Enum.GetValues(typeof(ActorFaceFilters)))
            {
                faceFilters.Add(filter.GetMixpanelPropertyName(), false);
            }

            if (actorClip.HasFaceLayer())
            {
                var config = actorClip.GetFaceLayer().action.GetFirstConstraintByType<FaceCaptureConstraint>().Configuration;
                foreach (ActorFaceFilters filter in Enum.GetValues(typeof(ActorFaceFilters)))
                {
                    // The indexer overwrites the false placeholders; Add would throw because the
                    // keys already exist.
                    faceFilters[filter.GetMixpanelPropertyName()] = filter.GetFaceFilterValue(config);
                }

                var defaultConfig = FaceCorrectionConfiguration.DEFAULT;
                if (config.ApplyMultipliers)
                {
                    var values = new Dictionary<string, string>();
                    // Each differing value is written with two decimals, so 1.5 becomes "1.50".
                    // Values equal to the default are left out, and the "_changed" key is still
                    // added with an empty dictionary when nothing differs.
                    if (config.EyesMult != defaultConfig.EyesMult)
                    {
                        values.Add("eyes", config.EyesMult.ToString("F2"));
                    }

                    if (config.BrowsMult != defaultConfig.BrowsMult)
                    {
                        values.Add("brows", config.BrowsMult.ToString("F2"));
                    }

                    if (config.JawMult != defaultConfig.JawMult)
                    {
                        values.Add("jaw", config.JawMult.ToString("F2"));
                    }

                    if (config.MouthMult != defaultConfig.MouthMult)
                    {
                        values.Add("mouth", config.MouthMult.ToString("F2"));
                    }

                    faceFilters.Add("filter_face_expression_modifiers_changed", values);
                }

                // Same pattern as the multipliers, for the left and right blink maximums.
                if (config.ApplyEyeBlinkRange)
                {
                    var values = new Dictionary<string, string>();
                    if (config.LeftBlinkingMax != defaultConfig.LeftBlinkingMax)
                    {
                        values.Add("blink_left", config.LeftBlinkingMax.ToString("F2"));
                    }

                    if (config.RightBlinkingMax != defaultConfig.RightBlinkingMax)
                    {
                        values.Add("blink_right", config.RightBlinkingMax.ToString("F2"));
                    }

                    faceFilters.Add("filter_face_blink_range_modifiers_changed", values);
                }
            }

            return faceFilters;
        }

        /// <summary>
        /// Maps motion library asset metadata onto "asset_"-prefixed event keys, passing scalars
        /// through unchanged and joining each list field into one string through
        /// StringUtils.StringBuildListElements.
        /// </summary>
        public static Dictionary<string, object> GetMixpanelProperties(this MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            return new Dictionary<string, object>
            {
                { "asset_id", assetMetaData.asset_id },
                { "asset_name", assetMetaData.title },
                { "asset_publisher", assetMetaData.publisher },
                { "asset_actor_gender", assetMetaData.actor_gender },
                { "asset_price_tier", assetMetaData.price_tier.ToMixpanelFormat() },
                { "asset_price_usd", assetMetaData.price_usd },
                { "asset_price_eur", assetMetaData.price_eur },
                { "asset_is_looping", assetMetaData.is_looping },
                { "asset_fps", assetMetaData.fps },
                { "asset_start_frame", assetMetaData.start_frame },
                { "asset_end_frame", assetMetaData.end_frame },
                { "asset_loop_frame_start", assetMetaData.loop_frame_start },
                { "asset_loop_frame_end", assetMetaData.loop_frame_end },
                { "asset_created_at", assetMetaData.created_at },
                { "asset_updated_at", assetMetaData.updated_at },
                { "asset_categories", StringUtils.StringBuildListElements(assetMetaData.categories)},
                { "asset_sub_Categories", StringUtils.StringBuildListElements(assetMetaData.sub_categories)},
                { "asset_basic_Motions", StringUtils.StringBuildListElements(assetMetaData.basic_motions)},
                { "asset_custom_Tags", StringUtils.StringBuildListElements(assetMetaData.custom_tags)}
            };
        }

        /// <summary>
        /// Round-trips the object through JSON into a string dictionary, so only an object whose
        /// serialized form is a flat JSON object of scalar values fits; a null object serializes to
        /// "null" and comes back as null.
        /// </summary>
        public static Dictionary<string, string> ToStringDictionary(object serializableObject)
        {
            var serializeObject = JsonConvert.SerializeObject(serializableObject);
            var deserializeObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(serializeObject);
            return deserializeObject;
        }
    }
}
