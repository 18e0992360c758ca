/*
 * Lists the presets of one preset type and lets the user apply, edit, delete or add them, subject
 * to the custom-preset limits reported by the presets manager. SetType must come first: it links
 * the observable list to the manager's presets for that type, fixes the texts and paywall, and
 * refreshes the limit data. Any change to the list, and each edit or delete, recomputes the limit
 * flags, usage text and tooltip through UpdatePresetsManagerData, which ends by redrawing the
 * instancer and notifying bound views. Applying a preset dispatches on its runtime interface to
 * the scene, records a tracking event and closes the panel.
 */
using System;
using System.Collections.Generic;
using Entities.Animation.Constraints;
using EntitiesExporters.Export;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;
using Studio2.Scripts.DependencyInjection;
using Serilog;
using ILogger = Serilog.ILogger;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Entities.Abstractions.Helper;
using Entities.Extensions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Managers;
using StudioRuntimes.Presets;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Utilities;
using static Studio2.Scripts.Utilities.UiUtilities;

namespace Assets.Studio2.Scripts.UI.PresetsList
{

    public class PresetsListPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.PRESETS_LIST_PANEL;

        [SerializeField] private PresetsInstancer _presetsInstancer;
        [SerializeField] private Elements.UpgradeInfoBox _upgradeInfoBox;

        /// <summary>
        /// Observable list the instancer renders; its add and remove events keep the limit data
        /// current.
        /// </summary>
        private readonly LinkedEventList<IStudioPreset> _presets = new LinkedEventList<IStudioPreset>();

        private StudioPresetType _presetType;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;
        [StudioInject(StudioInjectionKey.IPresetsManager)]
        private readonly IPresetsManager _presetsManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private ILogger _logger;

        /// <summary>
        /// Holds entries for three preset types only; SetType indexes it directly, so any other
        /// type throws KeyNotFoundException there.
        /// </summary>
        private static readonly Dictionary<StudioPresetType, string> s_infoTooltipTexts = new Dictionary<StudioPresetType, string>()
        {
            {StudioPresetType.ACTOR_PROFILE, "Add Actors to the scene using existing presets. Presets are added when creating a new Actor, but are otherwise not linked to Actors in the scene. You can also edit or delete existing presets."},
            {StudioPresetType.EXPORT_OPTIONS, "Apply saved export option using existing presets. You can create new presets from the current Export Options and apply them, but are not automatically updated when changing export options."},
            {StudioPresetType.FACE_FILTERS, "Apply saved Face filter values using existing presets. You can create new presets from the current filter values and apply them, but are not automatically updated when changing Face filters."}
        };

        public bool ShowLimitReachedUpgradeInfo { get; private set; }
        /// <summary>
        /// Asks the instancer for visible entries rather than counting _presets.
        /// </summary>
        public bool HasNoPresets => !_presetsInstancer.HasVisibleEntries();
        public bool CanAddNewCustomPresets { get; private set; }
        public bool HasCustomPresetsAccess { get; private set; }
        public string CustomPresetsUsageText { get; private set; }
        public string PresetActionText { get; private set; }
        public string UpgradeBoxText { get; private set; }
        public string AddNewCustomPresetButtonTooltipText { get; private set; }
        public string PresetsInfoTooltip { get; private set; }
        public float CustomPresetsUsagePercentage { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<PresetsListPanel>().WithUnityContext(this);

            _presets.onObjectAdded += Presets_onObjectAdded;
            _presets.onObjectRemoved += Presets_onObjectRemoved;
            _presetsInstancer.SetDataSource(_presets);

            _presetsInstancer.onPresetApply += PresetsInstancer_onPresetApply;
            _presetsInstancer.onPresetEdit += PresetsInstancer_onPresetEdit;
            _presetsInstancer.onPresetDelete += PresetsInstancer_onPresetDelete;

            // A change of measurement unit only redraws; the limit data does not depend on it.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged += MeasurementMetric_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _presets.onObjectAdded -= Presets_onObjectAdded;
            _presets.onObjectRemoved -= Presets_onObjectRemoved;

            _presetsInstancer.onPresetApply -= PresetsInstancer_onPresetApply;
            _presetsInstancer.onPresetEdit -= PresetsInstancer_onPresetEdit;
            _presetsInstancer.onPresetDelete -= PresetsInstancer_onPresetDelete;

            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged -= MeasurementMetric_onValueChanged;
        }

        private void Presets_onObjectRemoved(object sender, object e)
        {
            UpdatePresetsManagerData();
        }

        private void Presets_onObjectAdded(object sender, object e)
        {
            UpdatePresetsManagerData();
        }

        private void MeasurementMetric_onValueChanged(object sender, MeasurementMetrics e)
        {
            UpdateUI();
        }

        private void PresetsInstancer_onPresetApply(object sender, IStudioPreset e)
        {
            // Dispatch is by the preset's runtime interface; an unknown kind throws before
            // tracking or closing happens.
            switch (e)
            {
                case IActorProfilePreset actorProfilePreset:
                    ScenePresenter.instance.RequestAddActorFromPreset(actorProfilePreset);
                    break;
                case IExportOptionsPreset exportOptionsPreset:
                    ScenePresenter.instance.ChangeExportOptions(exportOptionsPreset.PresetData);
                    break;
                case IFaceFiltersPreset faceFiltersPreset:
                    ScenePresenter.instance.SetSelectedFaceCaptureCorrections(faceFiltersPreset.PresetData);
                    break;
                default:
                    throw new NotImplementedException(e.GetType().ToString());
            }

            _mixPanelTrackingManager.TrackPresetApplied(e);

            CloseFloatingPanel();
        }

        private void PresetsInstancer_onPresetEdit(object sender, IStudioPreset preset)
        {
            switch (preset)
            {
                case IActorProfilePreset actorProfilePreset:
                    // Actor profiles are edited in their own panel; the other two kinds are
                    // overwritten in place with the current export options or face filter values
                    // from GetNewPresetData.
                    Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).OpenPresetEdit(actorProfilePreset);
                    break;
                case IExportOptionsPreset exportOptionsPreset:
                    DashboardPresenter.instance.UpdatePreset(exportOptionsPreset, GetNewPresetData());
                    break;
                case IFaceFiltersPreset faceFiltersPreset:
                    DashboardPresenter.instance.UpdatePreset(faceFiltersPreset, GetNewPresetData());
                    break;
                default:
                    // This branch reports the PresetType value, while the apply handler reports
                    // the runtime type name.
                    throw new NotImplementedException(preset.PresetType.ToString());
            }

            UpdatePresetsManagerData();
        }

        private void PresetsInstancer_onPresetDelete(object sender, IStudioPreset e)
        {
            // Removal goes through the dashboard presenter; the limit data is refreshed right
            // away, and again if the linked list raises its removed event.
            DashboardPresenter.instance.RequestRemovePreset(e);
            UpdatePresetsManagerData();
        }

        public void SetType(StudioPresetType type)
        {
            _presetType = type;
            // Relinking replaces the source the instancer shows; together with the list's events
            // this keeps the view in step with the manager.
            _presets.LinkTo(_presetsManager.GetPresets(_presetType));

            PresetActionText = GetPresetActionText();
            UpgradeBoxText = GetUpgradeBoxText();
            // Throws KeyNotFoundException for a type without a tooltip entry, before the remaining
            // state is updated.
            PresetsInfoTooltip = s_infoTooltipTexts[_presetType];
            _upgradeInfoBox.SetValues(GetPaywallType(), "presets_list_panel");

            UpdatePresetsManagerData();
        }

        private string GetUpgradeBoxText()
        {
            // Teams whose entitlements allow no further upgrade get the custom-plan message
            // whatever their access.
            if (!_commercialManager.GetSelectedTeamEntitlementsOrDefault().CanUpgradePlan())
            {
                return "Please contact us for a Custom plan quote.";
            }

            // With access the box offers a higher limit; without access it offers the feature
            // itself.
            return HasCustomPresetsAccess
                ? $"Upgrade to unlock more {_presetType.GetDescription()} presets"
                : $"Upgrade to access {_presetType.GetDescription()} presets";
        }

        private void UpdatePresetsManagerData()
        {
            // All flags are read fresh from the presets manager for the current type on every
            // change.
            ShowLimitReachedUpgradeInfo = _presetsManager.HasReachedCustomPresetsLimit(_presetType);

            CanAddNewCustomPresets = _presetsManager.CanAddCustomPreset(_presetType);
            HasCustomPresetsAccess = _presetsManager.HasCustomPresetsAccess(_presetType);
            // Must follow the two assignments above, since the tooltip is derived from
            // CanAddNewCustomPresets and HasCustomPresetsAccess.
            AddNewCustomPresetButtonTooltipText = GetAddNewCustomPresetButtonTooltipText();
            var customPresetsCount = _presetsManager.GetCustomPresetsCount(_presetType);
            var customPresetsLimit = _presetsManager.GetCustomPresetsLimit(_presetType);

            CustomPresetsUsageText = $"{customPresetsCount}/{customPresetsLimit}";
            // Example: 3 custom presets with a limit of 5 give "3/5" and 0.6; a limit of 0 yields
            // Infinity, or NaN when the count is also 0, because this is float division.
            CustomPresetsUsagePercentage = (float)customPresetsCount / customPresetsLimit;
            // Gives the instancer the data a new preset would be created from, which is null for
            // actor profiles.
            _presetsInstancer.SetNewPresetData(GetNewPresetData());

            UpdateUI();
        }

        private void UpdateUI()
        {
            _presetsInstancer.UpdateUI();
            RaiseOnValueChanged();
        }

        private string GetPresetActionText()
        {
            // Actor profile presets create an Actor, so they get their own wording; the others
            // read "Apply <description> preset".
            return _presetType == StudioPresetType.ACTOR_PROFILE ? "Add Actor from preset" : $"Apply {_presetType.GetDescription()} preset";
        }

        private string GetAddNewCustomPresetButtonTooltipText()
        {
            // No tooltip while adding is allowed; otherwise missing access is reported before the
            // limit.
            if (CanAddNewCustomPresets)
            {
                return null;
            }

            if (!HasCustomPresetsAccess)
            {
                return $"Custom {_presetType.GetDescription()} presets not available";
            }

            return $"Custom {_presetType.GetDescription()} presets limit reached";
        }

        private GenericPaywallTypes GetPaywallType()
        {
            // Access with no room left selects the limit-reached paywall, no access selects the
            // unavailable one, and any other preset type throws.
            if (HasCustomPresetsAccess)
            {
                return _presetType switch
                {
                    StudioPresetType.ACTOR_PROFILE => GenericPaywallTypes.ACTOR_PROFILE_PRESETS_LIMIT_REACHED,
                    StudioPresetType.EXPORT_OPTIONS => GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_LIMIT_REACHED,
                    StudioPresetType.FACE_FILTERS => GenericPaywallTypes.FACE_FILTERS_PRESETS_LIMIT_REACHED,
                    _ => throw new NotImplementedException(_presetType.ToString())
                };
            }
            return _presetType switch
            {
                StudioPresetType.ACTOR_PROFILE => GenericPaywallTypes.ACTOR_PROFILE_PRESETS_UNAVAILABLE,
                StudioPresetType.EXPORT_OPTIONS => GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_UNAVAILABLE,
                StudioPresetType.FACE_FILTERS => GenericPaywallTypes.FACE_FILTERS_PRESETS_UNAVAILABLE,
                _ => throw new NotImplementedException(_presetType.ToString())
            };
        }

        private object GetNewPresetData()
        {
            // Export options come from the saved player preferences and face filters from the
            // selected face capture constraint, or a default configuration when none is selected;
            // actor profiles and other types yield null.
            return _presetType switch
            {
                StudioPresetType.EXPORT_OPTIONS => StudioRuntimeUnity.playerPrefs.ExportOptions,
                StudioPresetType.FACE_FILTERS => ScenePresenter.instance.TryGetSelectedFaceCaptureConstraint(out var constraint, out _, out _) ? constraint.Configuration : new FaceCorrectionConfiguration(),
                _ => null
            };
        }

        public void AddNewPreset()
        {
            // The list closes before the add flow starts, so the actor profile panel or the
            // dashboard takes over on its own.
            CloseFloatingPanel();
            switch (_presetType)
            {
                case StudioPresetType.ACTOR_PROFILE:
                    Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).AddNewActor();
                    break;
                // Both kinds share one path because their data comes from GetNewPresetData.
                case StudioPresetType.EXPORT_OPTIONS or StudioPresetType.FACE_FILTERS:
                    DashboardPresenter.instance.RequestAddPreset(_presetType, GetNewPresetData());
                    break;
                default:
                    throw new NotImplementedException(_presetType.ToString());
            }
        }
    }

}
