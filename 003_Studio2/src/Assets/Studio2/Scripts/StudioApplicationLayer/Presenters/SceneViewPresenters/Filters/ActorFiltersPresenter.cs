/*
 * Keeps a filter panel in step with the actor clip selected in the scene, and passes the panel's
 * toggles and sliders on to the scene. SetUpPresenterData unhooks the previous clip and fetches
 * the selected actor's clip, its body and hands layers and a step-height handle. It adds an
 * inactive treadmill constraint to a body layer that lacks one, then calls UpdateFilters.
 * UpdateFilters rebuilds ActorFiltersData from scratch through LacsFilterHelper and pushes it to
 * the view; it also reruns when the clip raises a change request or the scene presenter reports an
 * actor state change. Each Request method applies one setting, asks for post-processing on
 * recorded clips where it applies, and records a usage metric. _activeScene is set only by the
 * scene-loaded event, so a scene must be loaded before SetUpPresenterData or any request can reach
 * it.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntitiesExporters;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Serilog;

namespace Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters
{
    /// <summary>
    /// Snapshot of what the filter panel shows: for most filters, one flag for whether it is
    /// offered and one for whether it is on, plus the step height and tracker snap distance values.
    /// UpdateFilters replaces it with a fresh default instance each time, so any flag not set for
    /// the current clip reads false and any number reads 0.
    /// </summary>
    public struct ActorFiltersData
    {
        public bool HasBodyFilters;
        public bool HasHandsFilters;
        public bool HasFaceFilters;
        public bool isLocomotionFilterEnabled;
        public bool IsLocomotionFilterAvailable;
        public bool isTreadmillFilterEnabled;
        public bool isTreadmillFilterAvailable;
        public bool isToeBendFilterEnabled;
        public bool isToeBendFilterAvailable;
        public bool isKneePopFilterEnabled;
        public bool isKneePopFilterAvailable;
        public bool isElevationTrackingEnabled;
        public bool isElevationTrackingAvailable;
        public bool canAccessElevationTracking;
        public bool isLegacyLocomotionEngineAvailable;
        public bool isLegacyLocomotionEngine;
        public float stepHeight;
        /// <summary>
        /// Range constants for step height, in the same units as stepHeight; nothing inside this
        /// presenter reads them.
        /// </summary>
        public const float STEP_HEIGHT_MIN_VALUE = 0.1f;
        public const float STEP_HEIGHT_MAX_VALUE = 0.5f;
        public bool isAutoDriftFixAvailable;
        public bool isAutoDriftFixEnabled;
        public bool IsPoseStabilizationAvailable;
        public bool IsPoseStabilizationEnabled;
        public bool IsTrackerSnapDistanceAvailable;
        public float TrackerSnapDistance;
        public bool IsHandsSmoothingFilterAvailable;
        /// <summary>
        /// Not stored in the struct: every read goes to the player prefs, so even an older copy of
        /// the data reports the latest saved value. This is why RequestSetHandsSmoothingFilter only
        /// has to save the prefs before resending the data.
        /// </summary>
        public readonly bool IsHandsSmoothingFilterEnabled => StudioRuntimeUnity.playerPrefs.IsHandsSmoothingEnabled;
    }
    
    public class ActorFiltersPresenter : IActorFiltersPresenter
    {
        public IActorFiltersView View { get; }
        
        /// <summary>
        /// Assigned only in the scene-loaded handler; every scene call below goes through it.
        /// </summary>
        private IStudioScene _activeScene;
        /// <summary>
        /// SetUpPresenterData subscribes to this clip's change event and unsubscribes before
        /// replacing it, so at most one clip is hooked at a time.
        /// </summary>
        private IActorClip _selectedActorClip;
        private BaseLayer _selectedClipBodyLayer;
        private BaseLayer _selectedClipHandsLayer;
        /// <summary>
        /// Scene handle for step height: UpdateContinuous previews a value and Commit finalizes it.
        /// It stays null when the selected clip has no body layer.
        /// </summary>
        private IFloatChangeHandle _snapSpacingStepHeightHandle;
        private ActorFiltersData _actorFiltersData;

        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        private readonly ScenePresenter _scenePresenter;
        private readonly ILogger _logger;

        public ActorFiltersPresenter(IActorFiltersView view, ScenePresenter scenePresenter, IStudioMixPanelTrackingManager mixPanelTrackingManager, IJalvorixDeviceManager jalvorixDeviceManager, ILogger logger)
        {
            View = view;
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _jalvorixDeviceManager = jalvorixDeviceManager;
            _scenePresenter = scenePresenter;
            _logger = logger;

            _actorFiltersData = new ActorFiltersData();
            
            // Both handlers stay attached for the presenter's lifetime; Dispose removes them.
            _scenePresenter.onCoilProActorStateChanged += ScenePresenter_onCoilProActorStateChanged;
            _scenePresenter.onSceneLoaded += ScenePresenter_onSceneLoaded;
        }

        public void Dispose()
        {
            _scenePresenter.onCoilProActorStateChanged -= ScenePresenter_onCoilProActorStateChanged;
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
        }
        
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            _activeScene = e;
        }

        private void ScenePresenter_onCoilProActorStateChanged(object sender, UIActor actor)
        {
            UpdateFilters();
        }

        /// <summary>
        /// Any change request on the selected clip, whatever its time range, triggers a full
        /// rebuild of the panel data.
        /// </summary>
        private void SelectedActorClip_onChangeRequested(object sender, TimeRangeLong e)
        {
            UpdateFilters();
        }
        
        public void SetUpPresenterData()
        {
            // The old clip's handler and cached layers are dropped first, so a selection change
            // never leaves stale layers or a second subscription behind.
            if (_selectedActorClip != null)
            {
                _selectedActorClip.onChangeRequested -= SelectedActorClip_onChangeRequested;
                _selectedActorClip = null;
                _selectedClipBodyLayer = null;
                _snapSpacingStepHeightHandle = null;
                _selectedClipHandsLayer = null;
            }

            // Only the clip is kept from the selected actor. With no selection the cleared fields
            // stay null, and UpdateFilters publishes all-false data.
            if (_scenePresenter.TryGetSelectedActor(out var uiActor, out _, out _, out _selectedActorClip) &&
                _selectedActorClip != null)
            {
                _selectedActorClip.onChangeRequested += SelectedActorClip_onChangeRequested;

                _selectedClipBodyLayer = _selectedActorClip?.GetBodyLayer();
                if (_selectedClipBodyLayer != null)
                {
                    // The handle is requested only for a clip that has a body layer, which is why
                    // both step-height requests return early on null.
                    _snapSpacingStepHeightHandle =
                        _activeScene.RequestHandleForStepHeightChange(_selectedActorClip);
                    
                    // A body layer without a treadmill constraint gets one added and then set
                    // inactive. The treadmill toggle then has a constraint to switch, without the
                    // filter starting out on.
                    if (_selectedClipBodyLayer.action.FindConstraint(x => x is TreadmillConstraint) == null)
                    {
                        _activeScene.AddTreadmillConstraint(_selectedClipBodyLayer);
                        _activeScene.SetActiveConstraint(_selectedActorClip, false, typeof(TreadmillConstraint));
                    }
                }
                
                // The hands layer is kept only when the clip has hand filters; the left hand is
                // preferred and the right is the fallback. TrackHandFilterToggledMetric reads its
                // live input component from this layer.
                _selectedClipHandsLayer =
                    (_selectedActorClip is not null && LacsFilterHelper.HasHandsFilters(_selectedActorClip))
                        ? _selectedActorClip.GetLeftHandLayer() ?? _selectedActorClip.GetRightHandLayer()
                        : null;
            }
            
            UpdateFilters();
        }
        
        /// <summary>
        /// Locomotion, legacy engine and drift fix share one order: apply through LacsFilterHelper,
        /// request post-processing (skipped for live clips), then record the metric.
        /// </summary>
        public void RequestSetLocomotionFilter(bool enableFilter)
        {
            LacsFilterHelper.RequestSetLocomotionFilter(_activeScene, _selectedActorClip, enableFilter);
            RequestPostProcessControllerUpdate();
            TrackBodyFilterToggledMetric(ActorBodyFilters.LOCOMOTION, enableFilter);
        }
        
        public void RequestSetLegacyLocomotionEngine(bool useLegacyEngine)
        {
            LacsFilterHelper.RequestSetLegacyLocomotionEngine(_activeScene, _selectedActorClip, useLegacyEngine);
            RequestPostProcessControllerUpdate();
            TrackBodyFilterToggledMetric(ActorBodyFilters.LEGACY_LOCOMOTION_ENGINE, useLegacyEngine);
        }

        public void RequestSetAutoDriftFix(bool autoDriftFix)
        {
            LacsFilterHelper.RequestSetAutoDriftFix(_activeScene, _selectedActorClip, autoDriftFix);
            RequestPostProcessControllerUpdate();
            TrackBodyFilterToggledMetric(ActorBodyFilters.AUTO_DRIFT_FIX, autoDriftFix);
        }
        
        public void RequestSetElevationTracking(bool enable)
        {
            // Turning tracking on without access opens the add-on panel with the source
            // "elevation_tracking" and returns without changing the scene. Turning it off is never
            // blocked by this check.
            if (enable && !_actorFiltersData.canAccessElevationTracking)
            {
                FloatingPanel
                    .Get<SmartsuitPro2RequiredFloatingPanel>(FloatingPanelIdentity
                        .COMMERCIAL_FLOWS_SMARTSUIT_PRO_2_ADDON_MODAL)
                    .OpenFromSource("elevation_tracking");
                return;
            }

            _activeScene.SetActiveSnapSpacing(_selectedActorClip, enable);
            RequestPostProcessControllerUpdate();
            _mixPanelTrackingManager.TrackElevationTrackingSnapspacingToggled(enable);
        }

        /// <summary>
        /// Called while the slider moves. It only previews through the handle and records nothing,
        /// leaving the commit, post-processing and metric to RequestCommitStepHeight.
        /// </summary>
        public void RequestUpdateStepHeight(float stepHeight)
        {
            if (_snapSpacingStepHeightHandle == null)
            {
                return;
            }

            _snapSpacingStepHeightHandle.UpdateContinuous(stepHeight);
        }
        
        public void RequestCommitStepHeight(float stepHeight)
        {
            if (_snapSpacingStepHeightHandle == null)
            {
                return;
            }

            // The final value goes through UpdateContinuous first, so Commit finalizes this value
            // rather than the last one dragged to.
            RequestUpdateStepHeight(stepHeight);
            _snapSpacingStepHeightHandle.Commit();
            RequestPostProcessControllerUpdate();
            _mixPanelTrackingManager.TrackElevationTrackingSnapspacingValueChanged(_actorFiltersData.stepHeight);
        }
        
        /// <summary>
        /// Treadmill, toe bend, knee pop and pose stabilization request no post-processing; they
        /// only set the constraint or state and record the metric.
        /// </summary>
        public void RequestSetTreadmillFilter(bool enableFilter)
        {
            LacsFilterHelper.SetTreadmillConstraint(_activeScene, _selectedActorClip, enableFilter, _logger);
            TrackBodyFilterToggledMetric(ActorBodyFilters.TREADMILL, enableFilter);
        }
        
        public void RequestSetToeBendFilter(bool enableFilter)
        {
            LacsFilterHelper.SetToeBendConstraint(_activeScene, _selectedActorClip, enableFilter, _logger);
            TrackBodyFilterToggledMetric(ActorBodyFilters.TOEBEND, enableFilter);
        }
        
        public void RequestSetKneePopFilter(bool enableFilter)
        {
            _activeScene.SetKneePopFilterState(_selectedActorClip, enableFilter);
            TrackBodyFilterToggledMetric(ActorBodyFilters.KNEEPOP, enableFilter);
        }

        public void RequestSetCoilProPoseStabilization(bool enable)
        {
            LacsFilterHelper.SetCoilProPoseStabilization(_activeScene, _selectedActorClip, enable, _logger);
            TrackBodyFilterToggledMetric(ActorBodyFilters.COILPRO_POSE_STABILIZATION, enable);
        }
        
        public void RequestUpdateTrackerSnapDistance(float trackerSnapDistance)
        {
        }
        
        /// <summary>
        /// Applies the distance through LacsFilterHelper, with no post-processing request and no
        /// metric.
        /// </summary>
        public void RequestCommitTrackerSnapDistance(float trackerSnapDistance)
        {
            LacsFilterHelper.RequestSetTrackerSnapDistance(_activeScene, _selectedActorClip, trackerSnapDistance);
        }
        
        public void RequestSetHandsSmoothingFilter(bool enableFilter)
        {
            // Availability is true only for a live clip with hand filters, as UpdateFilters sets
            // it; otherwise the request is ignored.
            if (!_actorFiltersData.IsHandsSmoothingFilterAvailable)
            {
                return;
            }
            // The setting goes to the device motion engine and is also saved in player prefs, so
            // IsHandsSmoothingFilterEnabled reports it on the next read.
            _jalvorixDeviceManager.MotionEngine.SetGlovesFilterCalculatorEnabled(enableFilter);
            StudioRuntimeUnity.playerPrefs.IsHandsSmoothingEnabled = enableFilter;
            StudioRuntimeUnity.playerPrefs.Save();
            TrackHandFilterToggledMetric(ActorHandsFilters.SMOOTHING, enableFilter);
            
            // The data is resent without a rebuild; the only value that differs is the smoothing
            // flag read from prefs.
            View.SetActorFiltersData(_actorFiltersData);
        }

        /// <summary>
        /// Post-processing is requested only for clips that are not live. The body layer is passed
        /// with a default-constructed TimeRangeLong and false.
        /// </summary>
        private void RequestPostProcessControllerUpdate()
        {
            if (LacsFilterHelper.IsLiveClip(_selectedActorClip))
            {
                return;
            }
            
            _activeScene.postProcessController.ChangeRequest(_selectedClipBodyLayer, new TimeRangeLong(), false);
        }

        private void UpdateFilters()
        {
            // Starting from defaults keeps no flag from a previous clip. For example, switching
            // from a body-tracked clip to a face-only clip leaves HasBodyFilters false.
            _actorFiltersData = new ActorFiltersData();

            if (_selectedActorClip is not null && LacsFilterHelper.HasBodyFilters(_selectedActorClip))
            {
                _actorFiltersData.HasBodyFilters = true;

                UpdateLocomotionFilter();

                // Treadmill and toe-bend status come from the clip's constraints rather than from
                // the locomotion data.
                LacsFilterHelper.GetTreadmillConstraintStatus(_selectedActorClip, out _actorFiltersData.isTreadmillFilterAvailable, out _actorFiltersData.isTreadmillFilterEnabled);

                LacsFilterHelper.GetToeBendConstraintStatus(_selectedActorClip, out _actorFiltersData.isToeBendFilterAvailable, out _actorFiltersData.isToeBendFilterEnabled);
            }

            if (_selectedActorClip is not null && LacsFilterHelper.HasHandsFilters(_selectedActorClip))
            {
                _actorFiltersData.HasHandsFilters = true;
                // Hand smoothing is offered only while the clip is live;
                // RequestSetHandsSmoothingFilter checks this flag before touching the motion
                // engine.
                _actorFiltersData.IsHandsSmoothingFilterAvailable = LacsFilterHelper.IsLiveClip(_selectedActorClip);
            }

            if (_selectedActorClip is not null && LacsFilterHelper.HasFaceFilters(_selectedActorClip))
            {
                _actorFiltersData.HasFaceFilters = true;
            }
            
            View.SetActorFiltersData(_actorFiltersData);
        }

        /// <summary>
        /// Copies the locomotion data field by field. It is called only in the body-filter branch,
        /// so without body filters all of these stay at their defaults.
        /// </summary>
        private void UpdateLocomotionFilter()
        {
            var locomotionData = LacsFilterHelper.GetLocomotionData(_selectedActorClip);
            _actorFiltersData.IsLocomotionFilterAvailable = locomotionData.IsLocomotionAvailable;
            _actorFiltersData.isLocomotionFilterEnabled = locomotionData.IsLocomotionEnabled;
            _actorFiltersData.isLegacyLocomotionEngineAvailable = locomotionData.IsLegacyLocomotionEngineAvailable;
            _actorFiltersData.isLegacyLocomotionEngine = locomotionData.LegacyLocomotionEngine;
            _actorFiltersData.isAutoDriftFixAvailable = locomotionData.IsAutoDriftFixAvailable;
            _actorFiltersData.isAutoDriftFixEnabled = locomotionData.AutoDriftFix;
            _actorFiltersData.isKneePopFilterAvailable = locomotionData.IsKneePopFilterAvailable;
            _actorFiltersData.isKneePopFilterEnabled = locomotionData.IsKneePopFilterEnabled;
            _actorFiltersData.isElevationTrackingAvailable = locomotionData.IsElevationTrackingAvailable;
            _actorFiltersData.canAccessElevationTracking = locomotionData.CanAccessElevationTracking;
            _actorFiltersData.isElevationTrackingEnabled = locomotionData.IsElevationTrackingEnabled;
            _actorFiltersData.stepHeight = locomotionData.StepHeight;
            _actorFiltersData.IsPoseStabilizationAvailable = locomotionData.IsPoseStabilizationAvailable;
            _actorFiltersData.IsPoseStabilizationEnabled = locomotionData.IsPoseStabilizationEnabled;
            _actorFiltersData.IsTrackerSnapDistanceAvailable = locomotionData.IsTrackerSnapDistanceAvailable;
            _actorFiltersData.TrackerSnapDistance = locomotionData.TrackerSnapDistance;
        }

        /// <summary>
        /// Looks up the first live input component on the body layer to attach to the metric. If
        /// none is found it logs a warning and still sends the metric.
        /// </summary>
        private void TrackBodyFilterToggledMetric(ActorBodyFilters filterType, bool enabled)
        {
            if (!_selectedClipBodyLayer.TryGetFirstLayerLiveInputComponent(
                    out BaseLiveInputComponent baseLiveInputComponent))
            {
                _logger.Warning(
                    $"Could not find any {typeof(BaseLiveInputComponent)} in layer {_selectedClipBodyLayer.GetType()}");
            }
            
            _mixPanelTrackingManager.TrackBodyFilterToggled(filterType, enabled, baseLiveInputComponent);
        }
        
        /// <summary>
        /// Same lookup as the body metric, but on the cached hands layer: it warns when no live
        /// input component is found and still sends the hands metric.
        /// </summary>
        private void TrackHandFilterToggledMetric(ActorHandsFilters filterType, bool enabled)
        {
            if (!_selectedClipHandsLayer.TryGetFirstLayerLiveInputComponent(
                    out BaseLiveInputComponent smartglovesComponent))
            {
                _logger.Warning(
                    $"Could not find any {typeof(BaseLiveInputComponent)} in layer {_selectedClipHandsLayer.GetType()}");
            }
            
            _mixPanelTrackingManager.TrackHandsFilterToggled(filterType, enabled, smartglovesComponent);
        }
    }
}
