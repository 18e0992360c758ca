/*
 * License and entitlement payload for a user's team. The JSON plan, role and expiry fields map to
 * properties, and the entitlements nest in PlanEntitlements. UserRole runs Role through
 * RmpUser.UserRoleFromString, and ExpiresAtRelative wraps ExpiresAt in a DateTimeOffset.
 */
using System;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;

namespace GarmeDor.models
{
	/// <summary>
	/// Describe the RMP-team and user's plan.
	/// </summary>
	public class RmpTeamLicense
	{
		[JsonProperty("team_id")]
		public TeamId TeamId { get; set; }
		[JsonProperty("role")]
		public string Role { get; set; }
		[JsonProperty("plan")]
		public RmpPlanType Plan { get; set; }
		[JsonProperty("trial_sub_id")]
		public string TrialSubId { get; set; }
		/// <summary>
		/// Nullable.
		/// </summary>
		[JsonProperty("expires_at")]
		public DateTime? ExpiresAt { get; set; }

		[JsonProperty("entitlements")]
		public PlanEntitlements PlanEntitlements { get; set; }

		/// <summary>
		/// Normalised Role. Immutable.
		/// </summary>
		public RmpUserRole UserRole => RmpUser.UserRoleFromString(Role);

		/// <summary>
		/// Nullable.
		/// </summary>
		public DateTimeOffset? ExpiresAtRelative => ExpiresAt.HasValue ? new DateTimeOffset(ExpiresAt.Value) : (DateTimeOffset?) null;
	}

	/// <summary>
	/// Feature flags and numeric limits for a plan. A key missing from the JSON leaves its property
	/// at the default: false for flags and 0 for limits.
	/// </summary>
	public class PlanEntitlements
	{

		[JsonProperty("plan")]
		public RmpPlanType PlanType { get; set; }

		[JsonProperty("access_livestreaming")]
		public bool AccessLiveStreaming { get; set; }

		[JsonProperty("offline_days")]
		public int OfflineDays { get; set; }

		[JsonProperty("access_face_capture")]
		public bool AccessFaceCapture { get; set; }

		[JsonProperty("access_export_file_formats")]
		public AccessExportFileFormat[] AccessExportFileFormats { get; set; }

		[JsonProperty("access_export_skeleton_preset_overrides")]
		public bool AccessExportSkeletonPresetOverrides { get; set; }

		[JsonProperty("access_export_advanced_options")]
		public bool AccessExportAdvancedOptions { get; set; }

		[JsonProperty("export_options_presets_limit")]
		public int ExportOptionsPresetsLimit { get; set; }

		[JsonProperty("actor_presets_limit")]
		public int ActorPresetsLimit { get; set; }

		[JsonProperty("face_filters_presets_limit")]
		public int FaceFiltersPresetsLimit { get; set; }

		[JsonProperty("access_command_api_advanced_commands")]
		public bool AccessCommandApiAdvancedCommands { get; set; }

		[JsonProperty("access_retargeting")]
		public bool AccessRetargeting { get; set; }

		[JsonProperty("access_import_character")]
		public bool AccessImportCharacter { get; set; }

		[JsonProperty("access_recording_trigger_messages")]
		public bool AccessRecordingTriggerMessages { get; set; }

		[JsonProperty("access_elevation_tracking")]
		public bool AccessElevationTracking { get; set; }

		[JsonProperty("live_streaming_fps")]
		public int LiveStreamingFPS { get; set; }

		[JsonProperty("creator_seats_limit")]
		public int CreatorSeatsLimit { get; set; }

		/// <summary>
		/// Bound to the skip_asset_sync key, so true here means asset syncing is skipped.
		/// </summary>
		[JsonProperty("skip_asset_sync")]
		public bool DisableSyncing { get; set; }
	}
}
