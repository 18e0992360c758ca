/*
 * Wraps each presets list entry it creates. Every entry is initialised with the logger, the team
 * API and an update flag, and its apply, edit and delete requests are re-raised from this
 * instancer's own events with the entry as sender. The update flag compares each entry's preset
 * against the last value given to SetNewPresetData. UpdateUI and SetNewPresetData push changes to
 * entries that are already shown.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Presets;
using StudioRuntimes.Utilities;
using Studio2.Scripts.DependencyInjection;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.UI.PresetsList
{
    public class PresetsInstancer : EntryGenericInstancer<PresetsListEntry>
    {
        /// <summary>
        /// Entries whose preset data equals this value get CanUpdatePresetData false. It stays null
        /// until SetNewPresetData is called.
        /// </summary>
        private object _newPresetData;
        /// <summary>
        /// This field is never assigned in this class; it comes through the StudioInject attribute
        /// and is handed to each entry for looking up creator names.
        /// </summary>
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        private ILogger _logger;

        public event EventHandler<IStudioPreset> onPresetApply;
        public event EventHandler<IStudioPreset> onPresetEdit;
        public event EventHandler<IStudioPreset> onPresetDelete;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<PresetsInstancer>();
        }

        protected override void OnEntryToBeCreated(PresetsListEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.Initialize(_logger, _teamAPI, CanUpdatePresetData(entry.value));
            entry.onPresetApply += Entry_onPresetApply;
            entry.onPresetEdit += Entry_onPresetEdit;
            entry.onPresetDelete += Entry_onPresetDelete;
        }

        /// <summary>
        /// Removes exactly the three handlers added in OnEntryToBeCreated, so a destroyed entry no
        /// longer forwards requests here.
        /// </summary>
        protected override void OnEntryToBeDestroyed(PresetsListEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            
            entry.onPresetApply -= Entry_onPresetApply;
            entry.onPresetEdit -= Entry_onPresetEdit;
            entry.onPresetDelete -= Entry_onPresetDelete;
        }

        private void Entry_onPresetApply(object sender, IStudioPreset e)
        {
            onPresetApply?.Invoke(sender, e);
        }

        private void Entry_onPresetEdit(object sender, IStudioPreset e)
        {
            onPresetEdit?.Invoke(sender, e);
        }

        private void Entry_onPresetDelete(object sender, IStudioPreset e)
        {
            onPresetDelete?.Invoke(sender, e);
        }

        public void UpdateUI()
        {
            foreach (PresetsListEntry entry in entries)
            {
                entry.RefreshUI();
            }
        }
        
        /// <summary>
        /// The value is stored first because CanUpdatePresetData reads it. Only existing entries
        /// are recomputed here; entries created later get the flag in OnEntryToBeCreated.
        /// </summary>
        public void SetNewPresetData(object newPresetData)
        {
            _newPresetData = newPresetData;
            
            foreach (PresetsListEntry entry in entries)
            {
                entry.SetCanUpdatePresetData(CanUpdatePresetData(entry.value));
            }
        }

        private bool CanUpdatePresetData(IStudioPreset preset)
        {
            return !PresetsHelper.PresetDataEquals(preset, _newPresetData);
        }
    }
}
