/*
 * Keeps every known incident and maintenance in one map by id, fills it from two list queries,
 * then keeps it current through two subscriptions. Each change reruns the choice of the one event
 * to show. onActiveStatusEventUpdated is raised only when that choice is a different object.
 * Initialize must run before anything is loaded or subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.schemas;
using GarmeDorUtil.Extensions;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes.Managers
{
    /// <summary>The service incident or maintenance going on now, from the backend's lists and live events.</summary>
    public class IncidentManager : IIncidentManager
    {
        private readonly TeamApi _teamApi;
        /// <summary>
        /// Incidents and maintenances share this map, so a later event with the same id replaces
        /// the earlier one.
        /// </summary>
        private readonly Dictionary<string, IStatusEvent> _events = new Dictionary<string, IStatusEvent>();

        public event EventHandler<IStatusEvent> onActiveStatusEventUpdated;

        public IStatusEvent ActiveStatusEvent { get; private set; }

        public IncidentManager(TeamApi teamApi)
        {
            _teamApi = teamApi;
        }

        public async Task Initialize()
        {
            var incidents = await _teamApi.Query<JObject>(RmpSchema.Queries.ListIncidents, disable_cache: true);
            var maintenances = await _teamApi.Query<JObject>(RmpSchema.Queries.ListMaintenances, disable_cache: true);
            foreach (RmpIncident incident in incidents?.Data?["listIncidents"]?.ToObject<List<RmpIncident>>() ?? new List<RmpIncident>())
                _events[incident.id] = incident;
            foreach (RmpMaintenance maintenance in maintenances?.Data?["listMaintenances"]?.ToObject<List<RmpMaintenance>>() ?? new List<RmpMaintenance>())
                _events[maintenance.id] = maintenance;
            // Chooses from the lists before the subscriptions start delivering events.
            Update();

            await _teamApi.Subscribe<JObject>(RmpSchema.Subscriptions.OnIncidentEvents(), r => OnEvent(r.Data?["onIncidentEvents"]?.ToObject<RmpIncident>()));
            await _teamApi.Subscribe<JObject>(RmpSchema.Subscriptions.OnMaintenanceEvents(), r => OnEvent(r.Data?["onMaintenanceEvents"]?.ToObject<RmpMaintenance>()));
        }

        private void OnEvent(IStatusEvent statusEvent)
        {
            // Events that failed to parse or carry no id are dropped.
            if (statusEvent?.id == null)
                return;
            _events[statusEvent.id] = statusEvent;
            Update();
        }

        /// <summary>An unresolved incident goes first; else a maintenance that is announced and not over.</summary>
        private void Update()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // A time_end of 0 counts as having no end. Example at now = 1000: an unresolved
            // incident with time_end 900 is skipped and one with time_end 0 is kept. Of several
            // kept incidents, the highest Severity wins.
            IStatusEvent active = _events.Values.OfType<RmpIncident>().Where(i => i.State != RmpIncidentState.resolved && (i.time_end == 0 || i.time_end > now))
                                      .OrderByDescending(i => i.Severity).Cast<IStatusEvent>().FirstOrDefault()
                                  ?? _events.Values.OfType<RmpMaintenance>().Where(m => m.notify_at <= now && m.time_end > now)
                                      .OrderBy(m => m.time_start).FirstOrDefault();
            // This is a reference comparison. A re-sent event replaces the stored object, so even
            // an unchanged active event fires again.
            if (active == ActiveStatusEvent)
                return;
            ActiveStatusEvent = active;
            onActiveStatusEventUpdated?.Invoke(this, active);
        }
    }
}
