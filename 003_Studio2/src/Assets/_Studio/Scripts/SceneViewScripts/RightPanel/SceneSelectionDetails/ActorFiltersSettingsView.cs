/*
 * Shows the per-actor filter toggles and two measurement fields in the scene details panel, and
 * turns every user action into a request on an ActorFiltersPresenter it creates in Awake. Filter
 * state comes back through SetActorFiltersData, and the read-only properties below derive what the
 * panel shows from that data plus the selected team's elevation-tracking entitlement. Each state
 * change, whether from data, entitlements or the face capture entry, ends in RaiseOnValueChanged
 * so the panel can redraw. The presenter, the entitlement subscription and the field handlers are
 * all released in OnDestroy.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using CommunityToolkit.Mvvm.ComponentModel;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using StudioRuntimes.Managers;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class ActorFiltersSettingsView : DetailsPanelSectionContentBase, IActorFiltersView
    {
        /// <summary>
        /// Latest filter state handed in by SetActorFiltersData; every filter property below reads
        /// from it, so it must be set before those properties are read.
        /// </summary>
        private ActorFiltersData _actorFiltersData;

        /// <summary>
        /// Face capture controls are handled by this entry itself; the view only relays its change
        /// event and asks it whether its values are still the defaults.
        /// </summary>
        [SerializeField] private FaceCaptureEntry _faceCaptureEntry;

        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)] private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.ICommercialManager)] private readonly ICommercialManager _commercialManager;

        [SerializeField] private MeasurementInputField _elevationTrackingStepHeightInputField;
        [SerializeField] private MeasurementInputField _trackerSnapDistanceInputField;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_ACTOR_FILTERS;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_ACTOR_FILTERS;
        public override bool ShowDuringRecording { get; } = false;
        public IActorFiltersPresenter Presenter { get; private set; }

        private ILogger _logger;

        /// <summary>
        /// Cached entitlement flag, refreshed whenever the selected team's entitlements change; it
        /// gates every elevation-tracking property.
        /// </summary>
        private bool _accessElevationTracking;

        /// <summary>
        /// The entitlement subscription and the initial read happen before the presenter exists, so
        /// the cached flag is already set when the presenter is built.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<ActorFiltersSettingsView>().WithUnityContext(this);

            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            // The field and face entry handlers are attached after this line because they call
            // straight into the presenter.
            Presenter = new ActorFiltersPresenter(this, ScenePresenter.instance, _mixPanelTrackingManager, _jalvorixDeviceManager, _logger);

            // Setup of MeasurementInputFields
            _elevationTrackingStepHeightInputField.onInputChanged += _stepHeightInputField_onInputChanged;
            _elevationTrackingStepHeightInputField.onInputCommitted += _stepHeightInputField_onInputCommitted;
            // Step height is limited to 0.1 to 0.5 meters; snap distance below allows 0.1 to 10
            // meters.
            _elevationTrackingStepHeightInputField.SetMinMaxMeters(minMeters: 0.1f, maxMeters: 0.5f);

            _trackerSnapDistanceInputField.onInputChanged += _trackerSnapDistanceInputField_onInputChanged;
            _trackerSnapDistanceInputField.onInputCommitted += _trackerSnapDistanceInputField_onInputCommitted;
            _trackerSnapDistanceInputField.SetMinMaxMeters(minMeters: 0.1f, maxMeters: 10f);

            _faceCaptureEntry.onValueChanged += FaceCaptureEntry_onValueChanged;
        }

        /// <summary>
        /// Detaches from the same events Awake joined and disposes the presenter, so no callback
        /// can reach it after it is torn down.
        /// </summary>
        private void OnDestroy()
        {
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;

            Presenter.Dispose();

            _elevationTrackingStepHeightInputField.onInputChanged -= _stepHeightInputField_onInputChanged;
            _elevationTrackingStepHeightInputField.onInputCommitted -= _stepHeightInputField_onInputCommitted;
            _trackerSnapDistanceInputField.onInputChanged -= _trackerSnapDistanceInputField_onInputChanged;
            _trackerSnapDistanceInputField.onInputCommitted -= _trackerSnapDistanceInputField_onInputCommitted;

            _faceCaptureEntry.onValueChanged -= FaceCaptureEntry_onValueChanged;
        }

        /// <summary>
        /// Live edits go to the presenter's RequestUpdate methods, and final values from the
        /// committed events go to its RequestCommit methods.
        /// </summary>
        private void _stepHeightInputField_onInputChanged(object sender, float value)
        {
            Presenter.RequestUpdateStepHeight(value);
        }

        private void _stepHeightInputField_onInputCommitted(object sender, float value)
        {
            Presenter.RequestCommitStepHeight(value);
        }

        private void FaceCaptureEntry_onValueChanged(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void _trackerSnapDistanceInputField_onInputChanged(object sender, float value)
        {
            Presenter.RequestUpdateTrackerSnapDistance(value);
        }

        private void _trackerSnapDistanceInputField_onInputCommitted(object sender, float value)
        {
            Presenter.RequestCommitTrackerSnapDistance(value);
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, StudioRuntimes.FileAPI.Team.IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        private void SetCommercialManagerValues(StudioRuntimes.FileAPI.Team.IPlanEntitlements entitlements)
        {
            _accessElevationTracking = entitlements.AccessElevationTracking;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Replaces the cached state and then fills the measurement fields.
        /// </summary>
        public void SetActorFiltersData(ActorFiltersData data)
        {
            _actorFiltersData = data;

            // Fields are only filled when their feature applies: step height while elevation
            // tracking is on, snap distance while it is available. The non-notifying setter is
            // used so that filling a field from data does not fire the change handlers back into
            // the presenter.
            if (_actorFiltersData.isElevationTrackingEnabled)
            {
                _elevationTrackingStepHeightInputField.SetCurrentMetersWithoutNotify(data.stepHeight);
            }

            if (_actorFiltersData.IsTrackerSnapDistanceAvailable)
            {
                _trackerSnapDistanceInputField.SetCurrentMetersWithoutNotify(data.TrackerSnapDistance);
            }

            RaiseOnValueChanged();
        }

        #region SettingsContentBase

        /// <summary>
        /// Refreshes the face entry's selection, asks the presenter to rebuild its data and then
        /// signals a redraw.
        /// </summary>
        public override void UpdateContent()
        {
            _faceCaptureEntry.UpdateSelectedAction();
            Presenter.SetUpPresenterData();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The section shows only if at least one of the body, hands or face filter groups exists
        /// in the current data.
        /// </summary>
        public override bool HasContent => AreBodyFiltersVisible || AreHandsFiltersVisible || AreFaceFiltersVisible;

        #endregion SettingsContentBase

        #region FilterProperties

        public bool AreBodyFiltersVisible => _actorFiltersData.HasBodyFilters;
        public bool AreHandsFiltersVisible => _actorFiltersData.HasHandsFilters;
        public bool AreFaceFiltersVisible => _actorFiltersData.HasFaceFilters;

        public bool IsLocomotionFilterAvailable => _actorFiltersData.IsLocomotionFilterAvailable;
        public bool IsLocomotionFilterEnabled => _actorFiltersData.isLocomotionFilterEnabled;

        /// <summary>
        /// The legacy engine option only counts as available while the locomotion filter itself is
        /// on.
        /// </summary>
        public bool IsLegacyLocomotionEngineAvailable => IsLocomotionFilterEnabled && _actorFiltersData.isLegacyLocomotionEngineAvailable;
        public bool IsLegacyLocomotionEngineEnabled => _actorFiltersData.isLegacyLocomotionEngine;

        /// <summary>
        /// Elevation tracking is tied to locomotion: it is visible when locomotion is either
        /// available or enabled.
        /// </summary>
        public bool IsElevationTrackingVisible => _actorFiltersData.IsLocomotionFilterAvailable || IsLocomotionFilterEnabled;
        /// <summary>
        /// Availability chains three checks: the data flag, the plan entitlement, and visibility.
        /// For example, with data available, locomotion enabled and no entitlement,
        /// IsElevationTrackingAvailableInPlan is false, so this is false.
        /// </summary>
        public bool IsElevationTrackingAvailable => _actorFiltersData.isElevationTrackingAvailable && IsElevationTrackingAvailableInPlan;
        public bool IsElevationTrackingAvailableInPlan => _accessElevationTracking && IsElevationTrackingVisible;
        /// <summary>
        /// Enabled is masked by the plan. If the data says enabled but the entitlement is missing,
        /// this reads false, and ToggleLocomotionElevationTracking then requests true.
        /// </summary>
        public bool IsElevationTrackingEnabled => _actorFiltersData.isElevationTrackingEnabled && IsElevationTrackingAvailableInPlan;

        public bool IsTreadmillFilterAvailable => _actorFiltersData.isTreadmillFilterAvailable;

        public bool IsTreadmillFilterEnabled => _actorFiltersData.isTreadmillFilterEnabled;

        public bool IsToeBendFilterAvailable => _actorFiltersData.isToeBendFilterAvailable;
        public bool IsToeBendFilterEnabled => _actorFiltersData.isToeBendFilterEnabled;

        public bool IsKneePopFilterAvailable => _actorFiltersData.isKneePopFilterAvailable;
        public bool IsKneePopFilterEnabled => _actorFiltersData.isKneePopFilterEnabled;

        public bool IsPoseStabilizationAvailable => _actorFiltersData.IsPoseStabilizationAvailable;
        public bool IsPoseStabilizationEnabled => _actorFiltersData.IsPoseStabilizationEnabled;

        public bool IsTrackerSnapDistanceAvailable => _actorFiltersData.IsTrackerSnapDistanceAvailable;

        public bool IsAutoDriftFixAvailable => _actorFiltersData.isAutoDriftFixAvailable;
        public bool IsAutoDriftFixEnabled => _actorFiltersData.isAutoDriftFixEnabled;
        #endregion

        #region SettingsDataRequests

        /// <summary>
        /// Each toggle asks the presenter for the opposite of the current property value; the
        /// view's data only changes once new state arrives through SetActorFiltersData.
        /// </summary>
        public void ToggleLocomotionFilter()
        {
            Presenter.RequestSetLocomotionFilter(!IsLocomotionFilterEnabled);
        }

        public void ToggleLocomotionEngine()
        {
            Presenter.RequestSetLegacyLocomotionEngine(!IsLegacyLocomotionEngineEnabled);
        }

        public void ToggleAutoDriftFix()
        {
            Presenter.RequestSetAutoDriftFix(!IsAutoDriftFixEnabled);
        }

        public void ToggleLocomotionElevationTracking()
        {
            Presenter.RequestSetElevationTracking(!IsElevationTrackingEnabled);
        }

        public void ToggleToeBendFilter()
        {
            Presenter.RequestSetToeBendFilter(!IsToeBendFilterEnabled);
        }

        public void ToggleTreadmillFilter()
        {
            Presenter.RequestSetTreadmillFilter(!IsTreadmillFilterEnabled);
        }

        public void ToggleKneePopFilter()
        {
            Presenter.RequestSetKneePopFilter(!IsKneePopFilterEnabled);
        }

        public void ToggleCoilProPoseStabilization()
        {
            Presenter.RequestSetCoilProPoseStabilization(!IsPoseStabilizationEnabled);
        }

        /// <summary>
        /// Opens the generic paywall panel preset for the elevation-tracking-unavailable case, with
        /// a string key alongside.
        /// </summary>
        public void OpenUpgradeModal()
        {
            FloatingPanel.Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                         .SetPaywallTypeAndOpen(GenericPaywallTypes.ELEVATION_TRACKING_UNAVAILABLE,
                                                "elevation_tracking_unavailable");
        }

        public bool IsHandsSmoothingFilterAvailable => _actorFiltersData.IsHandsSmoothingFilterAvailable;
        public bool IsHandsSmoothingFilterEnabled => _actorFiltersData.IsHandsSmoothingFilterEnabled;
        public void ToggleHandsSmoothingFilter()
        {
            Presenter.RequestSetHandsSmoothingFilter(!IsHandsSmoothingFilterEnabled);
        }

        /// <summary>
        /// The face reset button appears only while the face capture entry holds non-default
        /// values.
        /// </summary>
        public bool ShowFaceFiltersResetButton => !_faceCaptureEntry.AreDefaultValues();

        #endregion
    }
}
