/*
 * Reads a team licence's plan entitlements through null-tolerant getters. A missing licence, or a
 * licence without entitlements, gives the free plan, zero offline time, every feature off, no
 * export formats and limits of zero. The trial-rejected flag is passed in separately and kept as
 * given.
 */
using System;
using GarmeDor.models;
using Jalvorix.Smartsuit.Studio;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The entitlements of a team's licence; a team without a licence has the free plan's (nothing).</summary>
    public class TeamPlanEntitlements : IPlanEntitlements
    {
        private readonly RmpTeamLicense _license;
        /// <summary>
        /// Null when the licence is null or has no entitlements; every getter below then falls back
        /// to its default.
        /// </summary>
        private PlanEntitlements entitlements => _license?.PlanEntitlements;

        public TeamPlanEntitlements(RmpTeamLicense license, bool trialRejected)
        {
            _license = license;
            TrialRejected = trialRejected;
        }

        /// <summary>
        /// Tries the entitlements first, then the licence's own plan, then FREE. For example, a
        /// licence with Plan set but no entitlements reports that plan while all its features stay
        /// off.
        /// </summary>
        public RmpPlanType PlanType => entitlements?.PlanType ?? _license?.Plan ?? RmpPlanType.FREE;
        /// <summary>
        /// OfflineDays of 3 gives a three-day TimeSpan; no value gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan OfflineDuration => TimeSpan.FromDays(entitlements?.OfflineDays ?? 0);
        public bool DisableSyncing => entitlements?.DisableSyncing ?? false;
        public bool AccessFaceCapture => entitlements?.AccessFaceCapture ?? false;
        public bool AccessLiveStreaming => entitlements?.AccessLiveStreaming ?? false;
        public bool AccessRecordingTriggerMessages => entitlements?.AccessRecordingTriggerMessages ?? false;
        public bool AccessElevationTracking => entitlements?.AccessElevationTracking ?? false;
        public bool AccessExportAdvancedOptions => entitlements?.AccessExportAdvancedOptions ?? false;
        public bool AccessExportSkeletonPresetOverrides => entitlements?.AccessExportSkeletonPresetOverrides ?? false;
        public AccessExportFileFormat[] AccessExportFileFormats => entitlements?.AccessExportFileFormats ?? Array.Empty<AccessExportFileFormat>();
        /// <summary>
        /// CommercialManagerHelper treats a limit of 0 or less as no limit, so a team without
        /// entitlements reads as having unlimited seats.
        /// </summary>
        public int CreatorSeatsLimit => entitlements?.CreatorSeatsLimit ?? 0;
        public bool TrialRejected { get; }
        /// <summary>
        /// Read from the licence itself, so it is present even when the entitlements are missing.
        /// </summary>
        public DateTime? ExpiresAt => _license?.ExpiresAt;

        /// <summary>
        /// Not part of IPlanEntitlements. Any preset type not listed returns 0, as does a missing
        /// licence.
        /// </summary>
        public int GetPresetsLimit(Presets.StudioPresetType presetType) => presetType switch
        {
            Presets.StudioPresetType.ACTOR_PROFILE => entitlements?.ActorPresetsLimit ?? 0,
            Presets.StudioPresetType.EXPORT_OPTIONS => entitlements?.ExportOptionsPresetsLimit ?? 0,
            Presets.StudioPresetType.FACE_FILTERS => entitlements?.FaceFiltersPresetsLimit ?? 0,
            _ => 0,
        };
    }
}
