using System;
using GarmeDor.models;

namespace GarmeDorUtil.Extensions
{
	/// <summary>How an incident or a maintenance window shows to the user and whether it keeps them out.</summary>
	public static class StatusEventExtensions
	{
		/// <summary>An incident's own severity; a maintenance window counts as maintenance.</summary>
		public static RmpIncidentSeverity StatusSeverity(this IStatusEvent statusEvent) => statusEvent switch
		{
			RmpIncident incident => incident.Severity,
			RmpMaintenance => RmpIncidentSeverity.maintenance,
			_ => RmpIncidentSeverity.info,
		};

		/// <summary>A critical incident not yet resolved, or a maintenance window under way, keeps users out of the application.</summary>
		public static bool BlocksApplicationAccess(this IStatusEvent statusEvent)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			return statusEvent switch
			{
				RmpIncident incident => incident.Severity == RmpIncidentSeverity.critical && incident.State != RmpIncidentState.resolved,
				RmpMaintenance maintenance => maintenance.time_start <= now && (maintenance.time_end == 0 || now < maintenance.time_end),
				_ => false,
			};
		}

		/// <summary>The event's message; a maintenance window's also says when it runs (UTC).</summary>
		public static string GetStatusMessage(this IStatusEvent statusEvent)
		{
			if (statusEvent is not RmpMaintenance maintenance || maintenance.time_start == 0)
				return statusEvent.message;
			string start = DateTimeOffset.FromUnixTimeSeconds(maintenance.time_start).UtcDateTime.ToString("yyyy-MM-dd HH:mm");
			string end = maintenance.time_end == 0 ? "further notice" : DateTimeOffset.FromUnixTimeSeconds(maintenance.time_end).UtcDateTime.ToString("yyyy-MM-dd HH:mm");
			return $"{statusEvent.message} (maintenance from {start} until {end} UTC)";
		}
	}
}
