/*
 * Drives the residual-volume heatmap controls for one coil: a 0–1 threshold slider, a draw-type
 * dropdown, and visibility and reset actions, all forwarded to ScenePresenter. Initialize binds
 * the coil, subscribes to its updates and obtains a threshold change handle. ResetData undoes that
 * binding, and OnDestroy calls it before removing the UI and global subscriptions made in Awake.
 * Slider drags stream values through the handle continuously, while a commit finalizes the change
 * and records an analytics event. UpdateUI re-syncs the slider and recomputes whether the heatmap
 * may be enabled whenever the coil updates, a calibration finishes or clip isolation mode changes.
 */
using System;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Components;
using Entities.Extensions;
using Entities.Helper;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes.TransformHandles;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsResidualVolumeOptions : SerializedPropertyBase
    {
        [SerializeField] private SliderInputField _residualThresholdField;
        [SerializeField] private GenericDropdownField _residualVolumeDrawTypeDropdown;

        private UICoilDevice _uiCoil;
        private IFloatChangeHandle _residualVolumeThresholdHandle;
        /// <summary>
        /// Built once from the VolumeDrawType enum and reused each time the dropdown opens.
        /// </summary>
        private readonly Entities.Abstractions.Generics.EventList<GenericDropdownOption> _volumeDrawOptions = UiUtilities.GetDropdownOptions<VolumeDrawType>();
        
        public bool CanEnableResidualVolume { get; private set; }

        /// <summary>
        /// Needs both the enable condition and the coil's own visibility flag; with no bound coil
        /// it is false.
        /// </summary>
        public bool IsResidualVolumeVisible => CanEnableResidualVolume && (_uiCoil?.IsResidualVolumeVisible ?? false); 
        /// <summary>
        /// The reset button stays hidden in clip isolation mode even when the heatmap is visible.
        /// </summary>
        public bool ShowResetVolumeButton => IsResidualVolumeVisible && !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;
        /// <summary>
        /// Null when no coil is bound.
        /// </summary>
        public string ResidualVolumeDrawTypeText => _uiCoil?.ResidualVolumeDrawType.GetDescription();

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public string ShowResidualVolumeTooltipText
        {
            get
            {
                if (!CanEnableResidualVolume)
                    return "Calibrate a Coil Pro-connected Actor to enable the 3D signal quality heatmap.";
                
                return "Draws a 3D heatmap of the Coil Pro signal quality throughout your space.";
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            _residualThresholdField.onInputChanged += ResidualThresholdField_onInputChanged;
            _residualThresholdField.onInputCommitted += ResidualThresholdField_onInputCommitted;
            // Threshold values are limited to the range 0 to 1.
            _residualThresholdField.SetMinMaxValues(0f, 1f, false);
            _residualThresholdField.SetTooltipText("Adjust the quality threshold for when the signal quality should be drawn in the 3D heatmap.");
            
            _residualVolumeDrawTypeDropdown.onDropdownOpenRequest += ResidualVolumeDrawTypeDropdown_onDropdownOpenRequest;
            _residualVolumeDrawTypeDropdown.onDropdownOptionSelected += ResidualVolumeDrawTypeDropdown_onDropdownOptionSelected;

            StudioUIManager.onNewtonCalibrated += StudioUIManager_onNewtonCalibrated;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
        }

        private void OnDestroy()
        {
            // Detaches from the bound coil first, so a later coil update cannot call UpdateUI on
            // this destroyed object.
            ResetData();
            _residualThresholdField.onInputChanged -= ResidualThresholdField_onInputChanged;
            _residualThresholdField.onInputCommitted -= ResidualThresholdField_onInputCommitted;
            
            _residualVolumeDrawTypeDropdown.onDropdownOpenRequest -= ResidualVolumeDrawTypeDropdown_onDropdownOpenRequest;
            _residualVolumeDrawTypeDropdown.onDropdownOptionSelected -= ResidualVolumeDrawTypeDropdown_onDropdownOptionSelected;
            
            StudioUIManager.onNewtonCalibrated -= StudioUIManager_onNewtonCalibrated;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
        }

        /// <summary>
        /// Must run before the slider is used, because both slider handlers and
        /// CommitCoilProResidualVolumeThreshold go through the handle obtained here; that handle is
        /// null before this call and after ResetData.
        /// </summary>
        public void Initialize(UICoilDevice uiCoil)
        {
            _uiCoil = uiCoil;
            _uiCoil.onValueUpdated += UiCoil_onValueUpdated;
            _residualVolumeThresholdHandle = ScenePresenter.instance.RequestCoilProResidualVolumeThresholdHandle(_uiCoil);
            UpdateUI();
        }
        
        /// <summary>
        /// Clears the coil binding and the threshold handle and disables the heatmap, but raises no
        /// change notification itself.
        /// </summary>
        public void ResetData()
        {
            if (_uiCoil != null)
            {
                _uiCoil.onValueUpdated -= UiCoil_onValueUpdated;
                _uiCoil = null;
            }

            _residualVolumeThresholdHandle = null;
            CanEnableResidualVolume = false;
        }

        private void ResidualThresholdField_onInputChanged(object sender, float e)
        {
            UpdateResidualVolumeThresholdValue(e);
        }

        private void ResidualThresholdField_onInputCommitted(object sender, float e)
        {
            CommitCoilProResidualVolumeThreshold(e);
        }

        private void ResidualVolumeDrawTypeDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // The dropdown is rebuilt from the cached options on every open, with the coil's
            // current draw type passed as the selected entry, so it reflects changes made
            // elsewhere.
            _residualVolumeDrawTypeDropdown.InitializeDropdown(_volumeDrawOptions, 
                new GenericDropdownOption(_uiCoil.ResidualVolumeDrawType.GetDescription()), "");
        }

        private void ResidualVolumeDrawTypeDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // Option names are enum descriptions, so the selection is mapped back by description;
            // a name that matches no VolumeDrawType value throws.
            if (!e.Name.TryGetEnumFromDescription<VolumeDrawType>(out var type))
                throw new System.InvalidCastException($"Cannot get enum value of type {nameof(VolumeDrawType)} from {e.Name}");
                
            ScenePresenter.instance.SetCoilProResidualVolumeDrawType(_uiCoil, type);
            RaiseOnValueChanged();
        }

        private void StudioUIManager_onNewtonCalibrated(object sender, NewtonComponent e)
        {
            UpdateUI();
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            UpdateUI();
        }

        private void UiCoil_onValueUpdated(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void UpdateResidualVolumeThresholdValue(float threshold)
        {
            _residualVolumeThresholdHandle.UpdateContinuous(threshold); //Continuous because of UI (slider)
        }

        /// <summary>
        /// Sends the final value as one more continuous update before Commit, so the committed
        /// value is the one passed in, then logs the change as an analytics event.
        /// </summary>
        public void CommitCoilProResidualVolumeThreshold(float threshold)
        {
            UpdateResidualVolumeThresholdValue(threshold);
            _residualVolumeThresholdHandle.Commit();

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.COIL_PRO_RESIDUAL_VOLUME_THRESHOLD_CHANGED);
        }
        
        private void UpdateUI()
        {
            if (_uiCoil == null)
                CanEnableResidualVolume = false;
            else
            {
                // SetValueWithoutNotify keeps this sync from firing onInputChanged, which would
                // push the same value back through the threshold handle.
                _residualThresholdField.SetValueWithoutNotify(_uiCoil.ResidualVolumeThreshold);
                // Enabled in clip isolation mode; otherwise enabled only while a live coil
                // constraint is active.
                CanEnableResidualVolume = StudioUIManager.uiContextManager.IsInClipIsolationMode.Value 
                                          || ScenePresenter.instance.IsLiveCoilProConstraintActive();
            }

            // Raised on both paths, including the unbound one, so bound views re-read the
            // properties.
            RaiseOnValueChanged();
        }

        public void ToggleResidualVolumeVisible()
        {
            // Flips the coil's current visibility, so a coil must be bound.
            ScenePresenter.instance.SetCoilProResidualVolumeVisible(_uiCoil, !_uiCoil.IsResidualVolumeVisible);
        }

        public void ResetResidualVolume()
        {
            ScenePresenter.instance.ResetCoilProResidualVolume(_uiCoil, true);
        }
    }
}
