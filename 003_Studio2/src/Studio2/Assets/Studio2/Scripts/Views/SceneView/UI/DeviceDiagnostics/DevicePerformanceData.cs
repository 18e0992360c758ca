/*
 * Three small enums: performance data types, a health status from Good (0) to Bad (2), and tooltip
 * positions.
 */
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public enum DevicePerformanceTypes
    {
        NetworkHealth,
        CpuSolver
    }

    public enum PerformanceHealthStatus
    {
        Good,
        Medium,
        Bad
    }

    public enum SensorTooltipPosition
    {
        Bottom,
        Right
    }
}
