/*
 * Edits a three-component vector through one TextMeshPro input field per axis, keyed by
 * Vector3Values flags. Each ApplyXValue, ApplyYValue or ApplyZValue call reads that axis's field
 * and builds a new vector, uniform when AreValuesUniform is set. It raises onInputCommitted only
 * when the vector changes. SetAvailableVector3Values controls which axes accept input. Tooltip,
 * placeholder and interactability are set through setters that end with the inherited
 * RaiseOnValueChanged. Submit listeners are added per field in Awake and removed in OnDestroy.
 */
namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    using global::Studio2.Scripts.UI.MessageBox;
    using global::Studio2.Scripts.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Threading.Tasks;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Vector3 = System.Numerics.Vector3;

    public class Vector3InputField : SerializedPropertyBase
    {
        private Vector3Values _availableValues = Vector3Values.ALL;

        public event EventHandler<Vector3> onInputCommitted;

        private const string DEFAULT_PLACEHOLDER_TEXT = "...";

        /// <summary>
        /// Shows up to three decimals with trailing zeros dropped, so 1.23456 shows "1.235" and 2
        /// shows "2". The decimal separator follows the current culture.
        /// </summary>
        private const string VECTOR3_STRING_FORMAT = "0.###";

        [SerializeField]
        private SerializedDictionary<Vector3Values, TMP_InputField> _inputFields;

        private readonly Dictionary<TMP_InputField, UnityAction<string>> _submitListeners = new Dictionary<TMP_InputField, UnityAction<string>>();

        private Vector3 _currentValue = Vector3.Zero;

        public string XValueText => _currentValue.X.ToString(VECTOR3_STRING_FORMAT);
        public string YValueText => _currentValue.Y.ToString(VECTOR3_STRING_FORMAT);
        public string ZValueText => _currentValue.Z.ToString(VECTOR3_STRING_FORMAT);

        public string TooltipText { get; private set; }

        public string PlaceholderText { get; private set; } = DEFAULT_PLACEHOLDER_TEXT;

        public bool IsInteractable { get; private set; } = true;
        /// <summary>
        /// A vector whose fields are all blank counts as empty, not as incomplete.
        /// </summary>
        public bool IsEmpty => _inputFields.Values.All(x => string.IsNullOrWhiteSpace(x.text));
        public bool IsIncomplete => !IsEmpty && _inputFields.Values.Any(x => string.IsNullOrWhiteSpace(x.text));
        public bool IsSelected => _inputFields.Values.Any(x => EventSystem.current.currentSelectedGameObject == x.gameObject);

        public bool ShowUniformValuesToggle { get; private set; }
        public bool AreValuesUniform { get; private set; }

        public bool CanSetValueX => _availableValues.HasFlag(Vector3Values.X);
        public bool CanSetValueY => _availableValues.HasFlag(Vector3Values.Y);
        public bool CanSetValueZ => _availableValues.HasFlag(Vector3Values.Z);

        public float InputFieldAlpha => UiUtilities.GetInteractableAlpha(IsInteractable);

        protected override void Awake()
        {
            base.Awake();
            foreach (var inputField in _inputFields.Values)
            {
                // Each iteration captures its own inputField, so a submit is routed back to the
                // field that raised it.
                UnityAction<string> listener = (value) => OnInputFieldSubmit(inputField, value);
                // The exact delegate is kept because RemoveListener in OnDestroy only detaches the
                // same instance that was added.
                _submitListeners[inputField] = listener;
                inputField.onSubmit.AddListener(listener);
            }
        }

        private void OnDestroy()
        {
            foreach (var pair in _submitListeners)
            {
                pair.Key.onSubmit.RemoveListener(pair.Value);
            }
            _submitListeners.Clear();
        }

        /// <summary>
        /// Sets the shown vector without raising onInputCommitted.
        /// </summary>
        public void SetValue(Vector3 value)
        {
            _currentValue = value;
            RaiseOnValueChanged();
        }

        public void SetPlaceholderText(string placeholderText)
        {
            PlaceholderText = placeholderText;
            RaiseOnValueChanged();
        }

        public void ResetPlaceholderText()
        {
            SetPlaceholderText(DEFAULT_PLACEHOLDER_TEXT);
        }

        public void SetIsInteractable(bool isInteractable)
        {
            IsInteractable = isInteractable;
            RaiseOnValueChanged();
        }

        public void SetTooltipText(string tooltipText)
        {
            TooltipText = tooltipText;
            RaiseOnValueChanged();
        }

        public void SetUniformToggleVisibility(bool showUniformToggle)
        {
            ShowUniformValuesToggle = showUniformToggle;
            RaiseOnValueChanged();
        }

        public void SetUniformValues(bool areUniform)
        {
            AreValuesUniform = areUniform;
            RaiseOnValueChanged();
        }

        public void SetAvailableVector3Values(Vector3Values availableValues)
        {
            _availableValues = availableValues;
            RaiseOnValueChanged();
        }

        private async void OnInputFieldSubmit(TMP_InputField inputField, string value)
        {
            try
            {
                // Calls UnityHelper.ResetTextPosition on the field, then deselects after a
                // one-millisecond delay that moves deselection out of the submit callback.
                // Failures go to an error popup because this async void handler has no caller to
                // throw to.
                UnityHelper.ResetTextPosition(inputField);
                await Task.Delay(1);
                EventSystem.current.SetSelectedGameObject(null);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.INPUT_FIELD_SUBMIT_FAILED, e);
            }
        }

        private void ApplyStringValue(string stringValue, Vector3Values valueType)
        {
            // Axes outside the available flags, and text that does not parse as a float, are
            // dropped silently with no event.
            if (!_availableValues.HasFlag(valueType))
            {
                return;
            }
            // The number is read from the current text of the field mapped to valueType.
            if (!UnityHelper.TryGetInputFieldFloatValue(_inputFields[valueType], out float value))
            {
                return;
            }
            Vector3 newValue;
            if (AreValuesUniform)
            {
                // In uniform mode the parsed number goes to all three components. For a current
                // value of (1,2,3) with 5 typed into Y, this gives (5,5,5), while non-uniform mode
                // gives (1,5,3).
                newValue = new Vector3(value);
            }
            else
            {
                // Only single-axis flags are handled. A combined flag such as ALL reaches the
                // default arm and throws.
                newValue = valueType switch
                {
                    Vector3Values.X => new Vector3(value, _currentValue.Y, _currentValue.Z),
                    Vector3Values.Y => new Vector3(_currentValue.X, value, _currentValue.Z),
                    Vector3Values.Z => new Vector3(_currentValue.X, _currentValue.Y, value),
                    _ => throw new NotImplementedException(valueType.ToString()),
                };
            }
            // Vector3 equality is component-wise, so retyping the same number raises nothing.
            if (newValue == _currentValue)
            {
                return;
            }
            _currentValue = newValue;
            onInputCommitted?.Invoke(this, _currentValue);
            RaiseOnValueChanged();
        }

        public void ApplyXValue(string stringValue)
        {
            ApplyStringValue(stringValue, Vector3Values.X);
        }

        public void ApplyYValue(string stringValue)
        {
            ApplyStringValue(stringValue, Vector3Values.Y);
        }

        public void ApplyZValue(string stringValue)
        {
            ApplyStringValue(stringValue, Vector3Values.Z);
        }

        /// <summary>
        /// Flips uniform mode without touching the stored vector. The new mode applies from the
        /// next Apply call.
        /// </summary>
        public void ToggleUniformValues()
        {
            AreValuesUniform = !AreValuesUniform;
            RaiseOnValueChanged();
        }
    }
}
