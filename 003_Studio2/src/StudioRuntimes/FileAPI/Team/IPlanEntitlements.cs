using System;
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
        bool TrialRejected { get; }
        bool AccessRecordingTriggerMessages { get; }
        DateTime? ExpiresAt { get; }
    }
}
