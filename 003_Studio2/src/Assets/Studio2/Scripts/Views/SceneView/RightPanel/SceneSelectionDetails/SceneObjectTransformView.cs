/*
 * Shows the selected item's position, rotation and scale in three vector fields and sends
 * committed edits back through ScenePresenter.ChangeTransform. It tracks the selection itself: on
 * each change it moves its handlers from the old item to the new one, wiring the item's transform
 * updates and the fields' commit events only while the item exposes transform handles. Values flow
 * from the item to the fields in UpdateInputFieldValues, and from the fields to ScenePresenter in
 * the commit handlers. A global rotate-visibility flag also gates the rotation row, and its
 * changes only re-raise the value-changed notification.
 */
using System;
using Assets.Studio2.Scripts.UIComponents;
using Assets.Studio2.Scripts.UIComponents.Elements;
using EntityTypes.Enums;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class SceneObjectTransformView : DetailsPanelSectionContentBase
    {
        [SerializeField] private Vector3InputField _positionInputField;
        [SerializeField] private Vector3InputField _rotationInputField;
        [SerializeField] private Vector3InputField _scaleInputField;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_TRANSFORM;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_TRANSFORM;
        /// <summary>
        /// There is no initializer, so this stays false and the section hides while recording.
        /// </summary>
        public override bool ShowDuringRecording { get; }

        /// <summary>
        /// Null when the selection does not implement IHasTransformHandles; the handle properties
        /// below then yield their fallback.
        /// </summary>
        private IHasTransformHandles _currentTransformItem;

        /// <summary>
        /// Each step is null-conditional, so a missing item or Transform gives
        /// default(UIEntityTransform) here instead of throwing.
        /// </summary>
        private UIEntityTransform _positionHandle => _currentTransformItem?.Transform?.Position ?? default;
        private UIEntityTransform _rotationHandle => _currentTransformItem?.Transform?.Rotation ?? default;
        private UIEntityTransform _scaleHandle => _currentTransformItem?.Transform?.Scale ?? default;

        protected override void Awake()
        {
            base.Awake();
            HideFeaturesManager.transformRotate.isVisible.onValueChanged += TransformRotate_onValueChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            // Only the scale field is given the uniform toggle; position and rotation keep their
            // default.
            _scaleInputField.SetUniformToggleVisibility(true);
        }

        private void OnDestroy()
        {
            HideFeaturesManager.transformRotate.isVisible.onValueChanged -= TransformRotate_onValueChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs args)
        {
            // Detach from the previous item before switching. Otherwise the field commit handlers
            // would be added a second time, each commit would call ChangeTransform twice, and the
            // old item's updates would keep rewriting the fields.
            if (_currentTransformItem != null)
            {
                _currentTransformItem.Transform.onTransformValuesUpdated -= TransformHandles_onTransformValuesUpdated;
                _positionInputField.onInputCommitted -= PositionInputField_onInputCommitted;
                _rotationInputField.onInputCommitted -= RotationInputField_onInputCommitted;
                _scaleInputField.onInputCommitted -= ScaleInputField_onInputCommitted;
            }

            // Any item that does not implement IHasTransformHandles becomes null, which leaves the
            // fields unwired.
            _currentTransformItem = args.NewSelectedItem as IHasTransformHandles;

            if (_currentTransformItem != null)
            {
                _currentTransformItem.Transform.onTransformValuesUpdated += TransformHandles_onTransformValuesUpdated;
                _positionInputField.onInputCommitted += PositionInputField_onInputCommitted;
                _rotationInputField.onInputCommitted += RotationInputField_onInputCommitted;
                _scaleInputField.onInputCommitted += ScaleInputField_onInputCommitted;
            }

            // Runs even when the new item is null, so the fields and HasContent follow a cleared
            // selection.
            UpdateContent();
        }

        private void TransformHandles_onTransformValuesUpdated(object sender, EventArgs e)
        {
            UpdateInputFieldValues();
        }

        private void PositionInputField_onInputCommitted(object sender, System.Numerics.Vector3 e)
        {
            // The handle is resolved at commit time from _currentTransformItem, so an edit targets
            // whichever item is selected when it is committed.
            ScenePresenter.instance.ChangeTransform(_positionHandle, e, true);
        }

        private void RotationInputField_onInputCommitted(object sender, System.Numerics.Vector3 e)
        {
            ScenePresenter.instance.ChangeTransform(_rotationHandle, e, true);
        }

        private void ScaleInputField_onInputCommitted(object sender, System.Numerics.Vector3 e)
        {
            ScenePresenter.instance.ChangeTransform(_scaleHandle, e, true);
        }

        /// <summary>
        /// Only ShowRotationInput reads this flag, so listeners just re-read properties; field
        /// values are left as they are.
        /// </summary>
        private void TransformRotate_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        public override bool HasContent =>
            _positionHandle.IsVisible ||
            _rotationHandle.IsVisible ||
            _scaleHandle.IsVisible;

        public override void UpdateContent()
        {
            UpdateInputFieldValues();
        }

        public void UpdateInputFieldValues()
        {
            // Each row is written only when its handle reports the matching TransformType. A
            // fallback or mismatched handle leaves that field's previous contents in place.
            if (_positionHandle.Type == TransformType.POSITION)
            {
                _positionInputField.SetValue(_positionHandle.GetValue());
                _positionInputField.SetAvailableVector3Values(UiUtilities.ToVector3Values(_positionHandle.AvailableAxes));
                // Availability sets both whether the row can be edited and the tooltip text taken
                // from IsUnavailableReason.
                _positionInputField.SetIsInteractable(_positionHandle.IsAvailable);
                _positionInputField.SetTooltipText(_positionHandle.IsUnavailableReason);
            }

            if (_rotationHandle.Type == TransformType.ROTATION)
            {
                _rotationInputField.SetValue(_rotationHandle.GetValue());
                _rotationInputField.SetAvailableVector3Values(UiUtilities.ToVector3Values(_rotationHandle.AvailableAxes));
                _rotationInputField.SetIsInteractable(_rotationHandle.IsAvailable);
                _rotationInputField.SetTooltipText(_rotationHandle.IsUnavailableReason);
            }

            if (_scaleHandle.Type == TransformType.SCALE)
            {
                _scaleInputField.SetValue(_scaleHandle.GetValue());
                _scaleInputField.SetAvailableVector3Values(UiUtilities.ToVector3Values(_scaleHandle.AvailableAxes));
                _scaleInputField.SetIsInteractable(_scaleHandle.IsAvailable);
                _scaleInputField.SetTooltipText(_scaleHandle.IsUnavailableReason);
            }

            RaiseOnValueChanged();
        }

        public bool ShowPositionInput => _positionHandle.IsVisible;
        /// <summary>
        /// Needs both the handle's own visibility and the global rotate flag. HasContent ignores
        /// that flag, so the section can stay visible while the rotation row is hidden.
        /// </summary>
        public bool ShowRotationInput => _rotationHandle.IsVisible && HideFeaturesManager.transformRotate.isVisible.Value;
        public bool ShowScaleInput => _scaleHandle.IsVisible;
    }
}
