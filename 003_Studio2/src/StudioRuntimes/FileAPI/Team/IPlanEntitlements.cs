/*
 * Describes what a team's plan permits as read-only values: the plan type, offline time, syncing,
 * per-feature access flags, allowed export formats, the creator seat limit, trial rejection and an
 * optional expiry. CommercialManagerHelper reads the expiry to tell whether and when the plan
 * ends.
 */
using System;
using GarmeDor.models;
using Jalvorix.Smartsuit.Studio;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>What the selected team's plan allows.</summary>
    public interface IPlanEntitlements
    {
        RmpPlanType PlanType { get; }
        TimeSpan OfflineDuration { get; }
        bool DisableSyncing { get; }
        bool AccessFaceCapture { get; }
        bool AccessLiveStreaming { get; }
        bool AccessRecordingTriggerMessages { get; }
        bool AccessElevationTracking { get; }
        bool AccessExportAdvancedOptions { get; }
        bool AccessExportSkeletonPresetOverrides { get; }
        AccessExportFileFormat[] AccessExportFileFormats { get; }
        int CreatorSeatsLimit { get; }
        bool TrialRejected { get; }
        DateTime? ExpiresAt { get; }
    }
}
