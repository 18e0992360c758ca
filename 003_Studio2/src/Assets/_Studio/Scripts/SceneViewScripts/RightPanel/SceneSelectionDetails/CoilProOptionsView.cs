/*
 * Edits the display and height options of the Coil Pro currently selected in the scene, sending
 * each change through ScenePresenter. UpdateContent rebinds to the current selection. It drops the
 * old device's subscription and height handle, then asks ScenePresenter for the selected coil and
 * a fresh handle. Height edits pass through that handle before they reach the device. Recording
 * state and the active clip are tracked from events to decide whether edit options are offered.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Abstractions;
using Entities.Components.LiveInput;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes.TransformHandles;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class CoilProOptionsView : DetailsPanelSectionContentBase
    {
        private bool _isRecording;
        private bool _isInClipView;
        /// <summary>
        /// Null when no Coil Pro is selected; the getters below then return false and HasContent
        /// hides the section.
        /// </summary>
        private UICoilDevice _uiCoilDevice;
        /// <summary>
        /// Holds the in-progress custom height change; it is recreated for each newly bound device
        /// and cleared when rebinding.
        /// </summary>
        private IFloatChangeHandle _coilCustomHeightHandle;
        [SerializeField] private MeasurementInputField _coilHeightInputField;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_COIL_PRO_OPTIONS;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_COIL_PRO_OPTIONS;
        public override bool ShowDuringRecording { get; } = true;

        protected override void Awake()
        {
            base.Awake();
            _coilHeightInputField.onInputChanged += _coilHeightInputField_onInputChanged;
            _coilHeightInputField.onInputCommitted += _coilHeightInputField_onInputCommitted;
            // The custom height field accepts 0 to 4.8 meters.
            _coilHeightInputField.SetMinMaxMeters(0, 4.8f);

            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
        }

        private void OnDestroy()
        {
            _coilHeightInputField.onInputChanged -= _coilHeightInputField_onInputChanged;
            _coilHeightInputField.onInputCommitted -= _coilHeightInputField_onInputCommitted;

            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
        }

        private void _coilHeightInputField_onInputChanged(object sender, float value)
        {
            UpdateCoilHeight(value);
        }

        private void _coilHeightInputField_onInputCommitted(object sender, float value)
        {
            CommitCoilHeight(value);
        }

        /// <summary>
        /// The device reported new values, so the field is refreshed from its current floor height.
        /// </summary>
        private void UiCoilDevice_OnValueUpdated(object sender, EventArgs e)
        {
            SetCurrentCoilHeight();
            RaiseOnValueChanged();
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            _isRecording = isRecording;
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs e)
        {
            _isInClipView = e.ActiveUIClip != null;
            RaiseOnValueChanged();
        }

        public override bool HasContent => _uiCoilDevice != null;
        /// <summary>
        /// The old device is unsubscribed first so a previously selected coil stops pushing updates
        /// into this view.
        /// </summary>
        public override void UpdateContent()
        {
            if (_uiCoilDevice != null)
            {
                _uiCoilDevice.onValueUpdated -= UiCoilDevice_OnValueUpdated;
                _coilCustomHeightHandle = null;
            }

            ScenePresenter.instance.TryGetSelectedCoilPro(out _uiCoilDevice, out _);
            if (_uiCoilDevice != null)
            {
                _uiCoilDevice.onValueUpdated += UiCoilDevice_OnValueUpdated;
                _coilCustomHeightHandle = ScenePresenter.instance.RequestCoilHeightHandle(_uiCoilDevice);
                SetCurrentCoilHeight();
            }

            RaiseOnValueChanged();
        }

        private void SetCurrentCoilHeight()
        {
            _coilHeightInputField.SetCurrentMetersWithoutNotify(_uiCoilDevice.HeightFromFloor);
        }

        /// <summary>
        /// Does nothing without a handle.
        /// </summary>
        private void CommitCoilHeight(float height)
        {
            if (_coilCustomHeightHandle == null)
            {
                return;
            }

            // The value is applied once more before Commit, so the committed height matches the
            // final input even if no live edit came before it.
            UpdateCoilHeight(height);

            _coilCustomHeightHandle.Commit();

            // Tracks the committed height, passing the handle's current meter value through
            // UiUtilities.MetersToCm.
            _mixPanelTrackingManager.TrackCoilProCustomHeightValueChanged(UiUtilities.MetersToCm(_coilCustomHeightHandle.GetCurrentValue()));
        }

        /// <summary>
        /// Feeds the value to the handle, then sets the device to whatever value the handle now
        /// reports rather than the raw input.
        /// </summary>
        private void UpdateCoilHeight(float height)
        {
            if (_coilCustomHeightHandle == null)
            {
                return;
            }

            _coilCustomHeightHandle.UpdateContinuous(height);
            _uiCoilDevice.SetCustomHeight(_coilCustomHeightHandle.GetCurrentValue());

            RaiseOnValueChanged();
        }

        // Get
        public bool MeshShown => _uiCoilDevice?.IsVisible ?? false;
        public bool CaptureSpaceShown => _uiCoilDevice?.IsCaptureSpaceVisible ?? false;
        public bool IsInverted => _uiCoilDevice?.IsInverted ?? false;
        public bool UsesCustomHeight => _uiCoilDevice?.UsesCustomHeight ?? false;
        /// <summary>
        /// For example, during recording AreEditOptionsAvailable is false, so the height field
        /// stays hidden even when the coil uses a custom height.
        /// </summary>
        public bool ShowCustomHeightInputField => UsesCustomHeight && AreEditOptionsAvailable;
        /// <summary>
        /// Editing is offered only while not recording and while no clip is active.
        /// </summary>
        public bool AreEditOptionsAvailable => !_isRecording && !_isInClipView;

        // Set
        public void ToggleMeshShown()
        {
            // Each toggle asks ScenePresenter for the opposite of the device's current flag, then
            // signals a redraw.
            ScenePresenter.instance.CoilVisibilityChangeRequest(_uiCoilDevice, !_uiCoilDevice.IsVisible);
            RaiseOnValueChanged();
        }

        public void ToggleCaptureSpaceShown()
        {
            ScenePresenter.instance.CoilCaptureSpaceVisibilityChangeRequest(_uiCoilDevice, !_uiCoilDevice.IsCaptureSpaceVisible);
            RaiseOnValueChanged();
        }

        public void ToggleIsInverted()
        {
            ScenePresenter.instance.CoilInvertRequest(_uiCoilDevice, !_uiCoilDevice.IsInverted);
            RaiseOnValueChanged();
        }

        public void ToggleUsesCustomHeight()
        {
            ScenePresenter.instance.CoilUseCustomHeightRequest(_uiCoilDevice, !_uiCoilDevice.UsesCustomHeight);
            RaiseOnValueChanged();
        }
    }
}
