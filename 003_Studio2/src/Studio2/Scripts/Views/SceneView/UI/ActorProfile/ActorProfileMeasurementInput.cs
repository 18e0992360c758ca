/*
 * Handles one actor-profile measurement row. It wraps a MeasurementInputField and re-raises that
 * field's events as onMeasurementValueChanged. A committed or reset value is sent with full args,
 * while live edits and empty states are sent with null args. OnEntryStart subscribes to the field
 * and OnEntryDestroyed unsubscribes. Initialize must run before UpdateValues, because it caches
 * the dimension source that UpdateValues reads for limits and the current value.
 * ActorMeasurementValueChangedArgs pairs the measurement with its new value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Entities.Helper;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Abstractions.Generics;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileMeasurementInput : DataViewEntryWithProperty<ActorProfileMeasurement>
    {
        [SerializeField] MeasurementInputField _inputField;

        /// <summary>
        /// Set only by Initialize and dereferenced by UpdateValues, so UpdateValues fails if
        /// Initialize has not run.
        /// </summary>
        IHaveActorDimensions _cachedActorDimensions;
        /// <summary>
        /// True when the dimension source reports the value as auto-set. The field is then shown
        /// empty, and CanResetField turns false.
        /// </summary>
        bool _isAutosetValue;

        /// <summary>
        /// Args are null for live edits and for empty values that do not clear the field, so
        /// handlers must check for null before reading Measurement or NewValue.
        /// </summary>
        public event EventHandler<ActorMeasurementValueChangedArgs> onMeasurementValueChanged;
        public float CurrentMetersValue => _inputField.CurrentMetersValue;

        protected override string ViewName => value.DisplayName;
        public bool CanResetField => !_isAutosetValue;
        public string MeasurementName { get; private set; }
        public string ResetButtonTooltipText { get; private set; }
        public Sprite DimensionTooltipImage { get; private set; }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            MeasurementName = value.DisplayName;
            // A required measurement's label gets a trailing asterisk.
            if (value.IsRequired) { MeasurementName += "*"; }

            // If no sprite is configured for this dimension, DimensionTooltipImage stays null.
            if (TooltipImageManager.Config.ActorProfileDimensions.TryGetValue(value.Dimension, out var sprite))
            {
                DimensionTooltipImage = sprite;
            }

            _inputField.onInputCommitted += _inputField_onInputCommitted;
            _inputField.onInputChanged += _inputField_onInputChanged;
            _inputField.onEmptyValueSet += _inputField_onEmptyValueSet;

            RaiseOnValueChanged();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            _inputField.onInputCommitted -= _inputField_onInputCommitted;
            _inputField.onInputChanged -= _inputField_onInputChanged;
            _inputField.onEmptyValueSet -= _inputField_onEmptyValueSet;
        }

        void _inputField_onInputChanged(object sender, float e)
        {
            onMeasurementValueChanged?.Invoke(this, null);
        }

        void _inputField_onInputCommitted(object sender, float measurementValue)
        {
            SetNewValue(measurementValue);
        }

        private void _inputField_onEmptyValueSet(object sender, EmptyValueSetArgs args)
        {
            // A clearing empty-set commits the dimension default through ResetToDefault. Otherwise
            // listeners only learn that the field state changed.
            if (args.ClearInputField)
            {
                ResetToDefault();
                return;
            }

            onMeasurementValueChanged?.Invoke(this, null);
        }

        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            _cachedActorDimensions = actorDimensions;
            _inputField.SetNotifyOnEmpty(true);
            // Optional fields may be left empty without error, but partly typed input is flagged
            // on every field.
            _inputField.SetErrorConditions(errorOnEmpty: value.IsRequired, errorOnIncomplete: true);

            // The reset button label follows the same split: required fields are cleared, optional
            // ones go back to their default.
            ResetButtonTooltipText = value.IsRequired ? "Clear value" : "Reset to default";

            UpdateValues();
        }

        public void UpdateValues()
        {
            _cachedActorDimensions.GetMinimumMaximum(value.Dimension, out var minValue, out var maxValue);

            _inputField.SetMinMaxMeters(minValue, maxValue, true, true);

            // The out flag is kept so that CanResetField and the branch below both see whether the
            // value was auto-set.
            var dimensionValue = _cachedActorDimensions.GetDimensionValue(value.Dimension, out _isAutosetValue);

            // An auto-set value is never shown as an entry. Required fields stay blank, while
            // optional ones show its magnitude as a placeholder; for example, -1.8 appears as 1.8.
            if (_isAutosetValue)
            {
                _inputField.ClearCurrentMeters();

                if (!value.IsRequired)
                {
                    _inputField.SetPlaceholderText(Mathf.Abs(dimensionValue));
                }
            }
            else
            {
                // Refreshing from the model writes the value without raising a field event, so no
                // commit echoes back out.
                _inputField.SetCurrentMetersWithoutNotify(dimensionValue);
                _inputField.ResetPlaceholderText();
            }

            RaiseOnValueChanged();
        }

        public bool IsEmpty() => _inputField.IsEmpty;
        public bool IsIncomplete() => _inputField.IsIncomplete;
        public bool IsSelected() => _inputField.IsSelected;

        void SetNewValue(float newValue)
        {
            onMeasurementValueChanged?.Invoke(this, new ActorMeasurementValueChangedArgs(value, newValue));
        }

        public void ResetToDefault()
        {
            // Reset goes through the same event path as a typed commit, using the dimension's
            // default value.
            SetNewValue(ActorProfileHelper.GetDefaultValue(value.Dimension, true));
        }
    }

    /// <summary>
    /// Event payload that pairs the changed measurement with the value to apply.
    /// </summary>
    public class ActorMeasurementValueChangedArgs : EventArgs
    {
        public ActorProfileMeasurement Measurement { get; }
        public float NewValue { get; }

        public ActorMeasurementValueChangedArgs(ActorProfileMeasurement measurement, float newValue)
        {
            this.Measurement = measurement;
            this.NewValue = newValue;
        }
    }
}
