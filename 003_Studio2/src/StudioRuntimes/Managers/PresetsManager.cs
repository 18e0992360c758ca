/*
 * Loads the selected team's non-deleted presets into one observable list per StudioPresetType and
 * reloads them on each team change. Creates, updates or deletes presets through the team API
 * before changing the local list. Limits come from the selected team's entitlements, and only
 * presets whose CanBeModified is true count against them. Lists are created on first request and
 * kept, so lists already handed out stay current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Helper;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using Newtonsoft.Json;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Presets;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's custom presets over the team API. How many a team may keep of each kind is an
    /// entitlement of its plan (none on the free plan).</summary>
    public class PresetsManager : IPresetsManager
    {
        private readonly TeamApi _teamApi;
        private readonly TeamAPI _teamAPI;
        private readonly CommercialManager _commercialManager;
        private readonly Dictionary<StudioPresetType, EventList<IStudioPreset>> _presets = new Dictionary<StudioPresetType, EventList<IStudioPreset>>();

        public PresetsManager(TeamApi teamApi, TeamAPI teamAPI, CommercialManager commercialManager)
        {
            _teamApi = teamApi;
            _teamAPI = teamAPI;
            _commercialManager = commercialManager;
            _teamAPI.onTeamChanged += (_, _) => Load().FireAndForgetExecute();
        }

        /// <summary>
        /// Any RmpPresetType besides ACTOR and FACE_FILTER maps to EXPORT_OPTIONS.
        /// </summary>
        public static StudioPresetType ToStudioPresetType(RmpPresetType type) => type switch
        {
            RmpPresetType.ACTOR => StudioPresetType.ACTOR_PROFILE,
            RmpPresetType.FACE_FILTER => StudioPresetType.FACE_FILTERS,
            _ => StudioPresetType.EXPORT_OPTIONS,
        };

        /// <summary>
        /// Unlike the mapping above, this one throws for types without a team preset kind.
        /// </summary>
        private static RmpPresetType ToRmpPresetType(StudioPresetType type) => type switch
        {
            StudioPresetType.ACTOR_PROFILE => RmpPresetType.ACTOR,
            StudioPresetType.FACE_FILTERS => RmpPresetType.FACE_FILTER,
            StudioPresetType.EXPORT_OPTIONS => RmpPresetType.EXPORT,
            _ => throw new ArgumentException($"No team presets of type {type}"),
        };

        public async Task Load()
        {
            List<RmpPreset> presets = await _teamApi.ListPresets(_teamAPI.selectedTeamId) ?? new List<RmpPreset>();
            // Lists are cleared in place rather than replaced, so holders of a list see the
            // reload.
            foreach (EventList<IStudioPreset> list in _presets.Values)
                list.Clear();
            // Each preset goes to the list of its mapped type, which is created if missing.
            foreach (RmpPreset preset in presets.Where(p => !p.is_deleted))
                GetPresets(ToStudioPresetType(preset.PresetType)).Add(StudioPreset.Create(preset));
        }

        public EventList<IStudioPreset> GetPresets(StudioPresetType presetType)
        {
            if (!_presets.TryGetValue(presetType, out EventList<IStudioPreset> list))
                _presets[presetType] = list = new EventList<IStudioPreset>();
            return list;
        }

        public bool HasCustomPresets(StudioPresetType presetType) => GetCustomPresetsCount(presetType) > 0;

        public bool HasCustomPresetsAccess(StudioPresetType presetType) => GetCustomPresetsLimit(presetType) > 0;

        /// <summary>
        /// Entitlements that are not TeamPlanEntitlements give a limit of 0.
        /// </summary>
        public int GetCustomPresetsLimit(StudioPresetType presetType) =>
            (_commercialManager.GetSelectedTeamEntitlementsOrDefault() as TeamPlanEntitlements)?.GetPresetsLimit(presetType) ?? 0;

        public int GetCustomPresetsCount(StudioPresetType presetType) => GetPresets(presetType).Count(p => p.CanBeModified);

        /// <summary>
        /// Example: a limit of 3 with 3 custom presets is reached. A limit of 0 with none is
        /// reached as well.
        /// </summary>
        public bool HasReachedCustomPresetsLimit(StudioPresetType presetType) => GetCustomPresetsCount(presetType) >= GetCustomPresetsLimit(presetType);

        public bool CanAddCustomPreset(StudioPresetType presetType) => HasCustomPresetsAccess(presetType) && !HasReachedCustomPresetsLimit(presetType);

        public async Task<IStudioPreset> AddPreset(StudioPresetType presetType, string presetName, object presetData)
        {
            // Checked before the request, so a refused add never reaches the server.
            if (!CanAddCustomPreset(presetType))
                throw new InvalidOperationException($"The team's plan allows no more {presetType} presets");
            // The id is made here, not by the server, and the data is stored as a JSON string.
            RmpPreset created = await _teamApi.CreatePreset(new RmpPresetInput
            {
                preset_id = Guid.NewGuid().ToString(), team_id = _teamAPI.selectedTeamId, name = presetName,
                PresetType = ToRmpPresetType(presetType), preset_data = JsonConvert.SerializeObject(presetData),
            }, true);
            var preset = StudioPreset.Create(created);
            GetPresets(presetType).Add(preset);
            return preset;
        }

        public async Task UpdatePreset(IStudioPreset preset, object presetData)
        {
            // The cast throws InvalidCastException for an IStudioPreset that is not a
            // StudioPreset.
            var known = (StudioPreset)preset;
            RmpPreset updated = await _teamApi.UpdatePreset(new RmpPresetInput
            {
                preset_id = known.preset.preset_id, team_id = known.preset.team_id, name = known.preset.name,
                PresetType = known.preset.PresetType, preset_data = JsonConvert.SerializeObject(presetData),
            }, true);
            // Keeps the data the server returns, or the data sent when the response is null. The
            // name and type stay unchanged.
            known.preset.preset_data = updated?.preset_data ?? JsonConvert.SerializeObject(presetData);
        }

        public async Task DeletePreset(IStudioPreset preset)
        {
            var known = (StudioPreset)preset;
            // The server delete runs first, so if it throws, the preset stays in the local list.
            await _teamApi.DeletePreset(known.preset.preset_id, known.preset.team_id, true);
            GetPresets(preset.PresetType).Remove(preset);
        }
    }
}
