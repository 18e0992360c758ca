/*
 * Presents one preset as a list row. Initialize, called by the owning instancer, resolves the type
 * icon, the edit icon and the tooltips and stores the team API. After that, computed properties
 * such as PresetDataInfo and PresetIconColor read the preset each time they are accessed. Apply,
 * edit and delete requests are raised as events carrying this entry and its preset, and
 * SetCanUpdatePresetData and RefreshUI re-raise the value-changed notification.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using CommunityToolkit.Mvvm.ComponentModel;
using Entities.Abstractions.Helper;
using Entities.Components;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using Serilog;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Presets;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.UI.PresetsList
{
    public class PresetsListEntry : DataViewEntryWithProperty<IStudioPreset>
    {
        public string PresetName => value.PresetName;
        public string PresetDataInfo => GetPresetDataInfo();
        public string PresetTooltipText { get; private set; }
        public string EditIconTooltipText { get; private set; }
        public bool CanBeModified => value.CanBeModified;
        public bool ShowIcon => PresetIcon != null;
        public bool ShowPresetDataInfo => !string.IsNullOrWhiteSpace(PresetDataInfo);
        /// <summary>
        /// False when the preset's data already equals the data the instancer was given. For the
        /// update-style types this turns the edit tooltip into "Already applied".
        /// </summary>
        public bool CanUpdatePresetData { get; private set; }

        public Sprite PresetIcon { get; private set; }
        public Sprite EditIcon { get; private set; }
        public Color PresetIconColor => GetPresetIconColor();

        private ITeamAPI _teamAPI;
        private ILogger _logger;
        
        public event EventHandler<IStudioPreset> onPresetApply;
        public event EventHandler<IStudioPreset> onPresetEdit;
        public event EventHandler<IStudioPreset> onPresetDelete;

        protected override string ViewName => value.PresetName;

        /// <summary>
        /// Must run before PresetDataInfo is read for a custom preset, since that uses _teamAPI. A
        /// type with no entry in the icon map leaves PresetIcon null, so ShowIcon is false. Types
        /// outside the five listed throw NotImplementedException.
        /// </summary>
        public void Initialize(ILogger logger, ITeamAPI teamAPI, bool canUpdatePresetData)
        {
            _logger = logger.ForContext<PresetsListEntry>().WithUnityContext(gameObject);
            _teamAPI = teamAPI;

            if (StudioIconManager.Config.PresetTypeIcons.TryGetValue(value.PresetType, out Sprite icon))
            {
                PresetIcon = icon;
            }

            // Null for modifiable presets, so only fixed defaults carry this tooltip.
            PresetTooltipText = value.CanBeModified ? null : "Default preset (cannot be edited)";
            
            EditIcon = value.PresetType switch
            {
                StudioPresetType.ACTOR_PROFILE => StudioIconManager.Config.generalIcons.CRUDIcons.Edit,
                StudioPresetType.EXPORT_OPTIONS or StudioPresetType.FACE_FILTERS or StudioPresetType.BVH_IMPORT or StudioPresetType.CSV_IMPORT => StudioIconManager.Config.generalIcons.CRUDIcons.Update,
                _ => throw new NotImplementedException(value.PresetType.ToString())
            };
            
            // Called last so that the tooltip is built for a type already accepted by the switch
            // above, and listeners are notified once everything is set.
            SetCanUpdatePresetData(canUpdatePresetData);
        }

        public void SetCanUpdatePresetData(bool canUpdatePresetData)
        {
            CanUpdatePresetData = canUpdatePresetData;

            EditIconTooltipText = GetEditIconTooltipText();
            
            RaiseOnValueChanged();
        }

        public void RefreshUI()
        {
            RaiseOnValueChanged();
        }

        private string GetEditIconTooltipText()
        {
            return value.PresetType switch
            {
                StudioPresetType.ACTOR_PROFILE => "Edit preset",
                StudioPresetType.EXPORT_OPTIONS or StudioPresetType.FACE_FILTERS or StudioPresetType.BVH_IMPORT or StudioPresetType.CSV_IMPORT => CanUpdatePresetData ? "Update preset" : "Already applied",
                _ => throw new NotImplementedException(value.PresetType.ToString())
            };
        }

        /// <summary>
        /// Pattern order matters: a preset matching both interfaces shows its height, not a
        /// username. Any other preset yields null, which makes ShowPresetDataInfo false.
        /// </summary>
        private string GetPresetDataInfo()
        {
            return value switch
            {
                IActorProfilePreset actorProfilePreset => UiUtilities.GetCurrentSettingMeasurementString(actorProfilePreset.PresetData.GetTotalHeight()),
                ICustomPreset customPreset => _teamAPI.GetTeamUsernameById(customPreset.CreatedBy),
                _ => null
            };
        }

        /// <summary>
        /// Actor profiles show their own stored colour; every other preset uses the theme's primary
        /// icon colour.
        /// </summary>
        private Color GetPresetIconColor()
        {
            if (value is IActorProfilePreset actorProfilePreset)
            {
                return actorProfilePreset.PresetData.Color.ConvertToUnity();
            }
            
            return StudioColorManager.GetColor(UIColorTags.PrimaryIconNormal);
        }
        
        #region Request callbacks
        public void RequestApplyPreset()
        {
            onPresetApply?.Invoke(this, value);
        }

        public void RequestEditPreset()
        {
            onPresetEdit?.Invoke(this, value);
        }

        public void RequestDeletePreset()
        {
            onPresetDelete?.Invoke(this, value);
        }
        #endregion
    }
}
