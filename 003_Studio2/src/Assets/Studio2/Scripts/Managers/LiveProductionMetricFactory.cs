/*
 * Builds analytics metric objects that each start from a shared set of properties.
 * InitializeBaseProperties gathers platform properties once into a static dictionary. Each
 * InitiateNew method then copies that dictionary, adds the current context and connected-device
 * properties, and passes the map to the metric's constructor. It then calls the metric's Initiate
 * with its own arguments and returns the metric. InitializeBaseProperties has to run before the
 * first metric is created, or the copies lack the platform properties.
 */
using System;
using System.Collections.Generic;
using EntitiesExporters.Export;
using Entities.Persistence;
using DorvaTix.Profilers;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.LiveProductionMetrics;

using static StudioRuntimeUnity;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Helper class to more easily create live production metrics
    /// </summary>
    public static class LiveProductionMetricFactory
    {
        /// <summary>
        /// Filled by InitializeBaseProperties and only read afterwards; each metric gets a copy
        /// rather than this instance, so metrics can add properties without touching the shared
        /// set.
        /// </summary>
        private static readonly Dictionary<string, object> s_baseProperties = new Dictionary<string, object>();

        /// <summary>
        /// Call once at startup to initialize base properties that will be included in all metrics
        /// </summary>
        public static void InitializeBaseProperties(SystemInfo systemInfo)
        {
            // Appends into the existing dictionary, so platform properties are gathered once and
            // reused for every later metric.
            MixpanelPropertiesBuilder.AppendPlatformProperties(s_baseProperties, systemInfo);
        }

        /// <summary>
        /// Create a new <see cref="Dictionary{TKey,TValue}"/> with statically set base properties. Avoids unnecessarily querying systemInfo and other static properties that won't change over the lifetime of the program.
        /// </summary>
        private static Dictionary<string, object> BuildNewBasePropertyMap()
        {
            // The copy constructor clones the entries into a new dictionary; values that are
            // objects stay shared by reference.
            var map = new Dictionary<string, object>(s_baseProperties);

            // Unlike the platform properties, these two groups are queried again on every call, so
            // each metric reflects the context and devices present when it is created.
            MixpanelPropertiesBuilder.AppendBaseContextProperties(map);
            MixpanelPropertiesBuilder.AppendConnectedDevicesProperties(map); 

            return map;
        }

        public static OpenApplicationMetric InitiateNewOpenApplicationMetric()
        {
            // Construct with the property map, then Initiate; every method below follows the same
            // two steps, and the caller receives a metric that is already initiated.
            var openApplicationMetric = new OpenApplicationMetric(BuildNewBasePropertyMap());
            openApplicationMetric.Initiate();

            return openApplicationMetric;
        }

        public static LogCountMetric InitiateNewLogCountMetric(ILogMessageReceiver logMessageReceiver)
        {
            var e = new LogCountMetric(BuildNewBasePropertyMap());
            e.Initiate(logMessageReceiver);

            return e;
        }

        public static ExportClipMetric InitiateNewExportClipMetric(SceneId sceneId, Entities.Persistence.World world, Guid exportContextId, ExportTask[] exportOptions)
        {
            var exportClipMetric = new ExportClipMetric(BuildNewBasePropertyMap());
            exportClipMetric.Initiate(sceneId, world, exportContextId, exportOptions);

            return exportClipMetric;
        }

        /// <summary>
        /// Single-task overload: wraps the task in a one-element array and passes it to the array
        /// overload.
        /// </summary>
        public static ExportClipMetric InitiateNewExportClipMetric(SceneId sceneId, World world, Guid exportContextId, ExportTask exportOptions) =>
            InitiateNewExportClipMetric(sceneId, world, exportContextId, new[] { exportOptions});

        public static FinishRecordingMetric InitiateNewFinishRecordingMetric(SceneId sceneId)
        {
            var finishRecordingMetric = new FinishRecordingMetric(BuildNewBasePropertyMap());
            finishRecordingMetric.Initiate(sceneId);

            return finishRecordingMetric;
        }

        public static InternetConnectivityMetric InitiateNewInternetConnectivityMetric()
        {
            var internetConnectivityMetric = new InternetConnectivityMetric(BuildNewBasePropertyMap());
            // internetConnectivityManager comes from the static import of StudioRuntimeUnity.
            internetConnectivityMetric.Initiate(internetConnectivityManager);

            return internetConnectivityMetric;
        }
        public static ApplyWiFiSettingsMetric InitiateNewApplyWiFiSettingsMetric(bool autoConnect)
        {
            var applyWifiSettingsMetric = new ApplyWiFiSettingsMetric(BuildNewBasePropertyMap());
            applyWifiSettingsMetric.Initiate(autoConnect);
            
            return applyWifiSettingsMetric;
        }

        public static UpgradeFirmwareMetric InitiateNewUpgradeFirmwareMetric()
        {
            var upgradeFirmwareMetric = new UpgradeFirmwareMetric(BuildNewBasePropertyMap());
            upgradeFirmwareMetric.Initiate();
            
            return upgradeFirmwareMetric;
        }

        public static OpenSceneMetric InitiateNewOpenSceneMetric(SceneId sceneId)
        {
            var openSceneMetric = new OpenSceneMetric(BuildNewBasePropertyMap());
            openSceneMetric.Initiate(sceneId);

            return openSceneMetric;
        }

        public static RecordingStatisticsMetric InitiateNewRecordingStatisticsMetric(SceneId sceneId, World world)
        {
            var recordingStatisticsMetric = new RecordingStatisticsMetric(BuildNewBasePropertyMap());
            recordingStatisticsMetric.Initiate(sceneId, world);

            return recordingStatisticsMetric;
        }
    }
}
