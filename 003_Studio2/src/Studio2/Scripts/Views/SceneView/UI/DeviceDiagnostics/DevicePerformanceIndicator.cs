/*
 * Turns a percentage score for one performance aspect into a status message and a signal color for
 * the diagnostics UI. The constructor fixes the title, description, thresholds and per-status text
 * table according to the indicator kind. Each UpdateIndicatorPerformancePercent call then
 * classifies the percent against the thresholds and stores the percent, the matching text and the
 * matching color for a view or tooltip to read. Both handled kinds use the same thresholds of 50
 * and 99.
 */
using System.Collections.Generic;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DevicePerformanceIndicator
    {
        /// <summary>
        /// Maps each status to its message. Only the NetworkHealth and CpuSolver branches fill it,
        /// and UpdateIndicatorPerformancePercent needs it filled.
        /// </summary>
        private Dictionary<PerformanceHealthStatus, string> statusTexts;
        public DevicePerformanceTypes devicePerformanceType;
        public int badPerformanceThreshold;
        public int mediumPerformanceThreshold;
        public int percent { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public string content { get; private set; }
        public Color contentColor { get; private set; }


        public DevicePerformanceIndicator(DevicePerformanceTypes devicePerformanceType)
        {
            this.devicePerformanceType = devicePerformanceType;

            switch (devicePerformanceType)
            {
                case DevicePerformanceTypes.NetworkHealth:
                    title = "Packets (WiFi)";
                    description = "Ιndicates if enough WiFi packets are being received.";

                    // Below 50 is Bad, 50 through 98 is Medium, and 99 or more is Good.
                    badPerformanceThreshold = 50;
                    mediumPerformanceThreshold = 99;

                    statusTexts = new Dictionary<PerformanceHealthStatus, string>
                    {
                        { PerformanceHealthStatus.Bad, "Poor performance - improve your network conditions."},
                        { PerformanceHealthStatus.Medium, "Network conditions can be improved."},
                        { PerformanceHealthStatus.Good, "Everything's looking good."}
                    };
                    break;

                case DevicePerformanceTypes.CpuSolver:
                    title = "Solver (CPU)";
                    description = "Indicates if your CPU can process frames fast enough.";

                    badPerformanceThreshold = 50;
                    mediumPerformanceThreshold = 99;

                    statusTexts = new Dictionary<PerformanceHealthStatus, string>
                    {
                        { PerformanceHealthStatus.Bad, "Poor performance - improve your processing power."},
                        { PerformanceHealthStatus.Medium, "CPU performance can be improved."},
                        { PerformanceHealthStatus.Good, "Everything's looking good."}
                    };
                    break;
            }
        }

        public void UpdateIndicatorPerformancePercent(int percent)
        {
            this.percent = percent;
            // Text and color come from the same classification of the same percent, so they always
            // agree with each other.
            content = statusTexts[GetDeviceStatusFromPercentage(percent)];
            contentColor = GetPerformanceHealthColor(percent);
        }

        private PerformanceHealthStatus GetDeviceStatusFromPercentage(int percent)
        {
            // The comparisons are strict: 49 is Bad, 50 is Medium, 98 is Medium and 99 is Good.
            // Negative values count as Bad and values above 100 count as Good.
            if (percent < badPerformanceThreshold)
                return PerformanceHealthStatus.Bad;
            else if (percent < mediumPerformanceThreshold)
                return PerformanceHealthStatus.Medium;
            else
                return PerformanceHealthStatus.Good;
        }

        private Color GetPerformanceHealthColor(int percent)
        {
            switch (GetDeviceStatusFromPercentage(percent))
            {
                case PerformanceHealthStatus.Good:
                    return StudioColorManager.GetColor(UIColorTags.SignalSuccessPrimary);
                case PerformanceHealthStatus.Medium:
                    return StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);
                case PerformanceHealthStatus.Bad:
                    return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
            }

            // Reached only for a status outside the three cases, which then falls back to the
            // error color.
            return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
        }
    }
}
