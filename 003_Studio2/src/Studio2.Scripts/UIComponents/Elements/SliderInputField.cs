/*
 * Keeps a numeric value for a slider paired with a TextMeshPro input field, optionally clamped to
 * a minimum and maximum. It also exposes display text, tooltip and placeholder.
 * ApplyInputFieldValue parses typed text, stores it through SetCurrentValue and then announces it
 * with onInputCommitted. ApplySliderValue commits the value already held. Every state change ends
 * with the inherited RaiseOnValueChanged.
 */
namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    using System;
    using System.Threading.Tasks;
    using global::Studio2.Scripts.UI.MessageBox;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class SliderInputField : SerializedPropertyBase
    {
        public event EventHandler<float> onInputCommitted;
        public event EventHandler<float> onInputChanged;

        public event EventHandler<EmptyValueSetArgs> onEmptyValueSet;

        private const string DEFAULT_PLACEHOLDER_TEXT = "...";

        [SerializeField]
        private TMP_InputField _inputField;

        /// <summary>
        /// Stays null until a value is first set, so CurrentValueText returns null while
        /// CurrentValue reads 0.
        /// </summary>
        private float? _currentValue;

        private bool _notifyOnEmpty;

        public bool ClampToMinValue { get; private set; }
        public bool ClampToMaxValue { get; private set; }

        /// <summary>
        /// F0 rounds to a whole number, so 12.6 gives "13".
        /// </summary>
        public string CurrentValueText => _currentValue == null ? null : string.Format("{0:F0}", _currentValue.Value);

        public string TooltipText { get; private set; }

        public string PlaceholderText { get; private set; } = DEFAULT_PLACEHOLDER_TEXT;

        public float CurrentValue
        {
            get => _currentValue ?? 0;
            private set => SetCurrentValue(value, true);
        }

        public float MinMetersValue { get; private set; }
        public float MaxMetersValue { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            _inputField.onSubmit.AddListener(OnInputFieldSubmit);
        }

        private void SetCurrentValue(float value, bool invokeInputChanged)
        {
            // The check compares the incoming, unclamped value with the stored one. A repeat of
            // the stored value returns before any clamping or events.
            if (_currentValue != null && _currentValue.Value == value)
            {
                return;
            }
            _currentValue = value;
            // Min is applied before max, so if MinMetersValue exceeds MaxMetersValue the result
            // ends at the max. With bounds 0 and 100 and both enforced, an input of 150 is stored
            // as 100.
            if (ClampToMinValue)
            {
                _currentValue = Math.Max(_currentValue.Value, MinMetersValue);
            }
            if (ClampToMaxValue)
            {
                _currentValue = Math.Min(_currentValue.Value, MaxMetersValue);
            }
            if (invokeInputChanged)
            {
                onInputChanged?.Invoke(this, _currentValue.Value);
            }
            RaiseOnValueChanged();
        }

        /// <summary>
        /// If enabled, if the input field is left empty (or user only types spaces), an event is raised to notify consumers of this component
        /// </summary>
        public void SetNotifyOnEmpty(bool enabled)
        {
            _notifyOnEmpty = enabled;
        }

        public void SetValueWithoutNotify(float value)
        {
            SetCurrentValue(value, false);
        }

        /// <summary>
        /// Only the bounds and flags change here. The stored value is not re-clamped until the next
        /// set.
        /// </summary>
        public void SetMinMaxValues(float minValue, float maxValue, bool enforceMin = false, bool enforceMax = false)
        {
            MinMetersValue = minValue;
            MaxMetersValue = maxValue;
            ClampToMinValue = enforceMin;
            ClampToMaxValue = enforceMax;
            RaiseOnValueChanged();
        }

        public void SetTooltipText(string text)
        {
            TooltipText = text;
            RaiseOnValueChanged();
        }

        public void SetPlaceholderText(string text)
        {
            PlaceholderText = text;
            RaiseOnValueChanged();
        }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(_inputField.text);
        }

        private async void OnInputFieldSubmit(string value)
        {
            try
            {
                // The one-millisecond delay moves the deselection out of the submit callback.
                // Exceptions in this async void handler are shown in an error popup rather than
                // escaping.
                await Task.Delay(1);
                EventSystem.current.SetSelectedGameObject(null);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.INPUT_FIELD_SUBMIT_FAILED, e);
            }
        }

        public void ApplySliderValue()
        {
            onInputCommitted?.Invoke(this, CurrentValue);
            RaiseOnValueChanged();
        }

        public void ApplyInputFieldValue()
        {
            // With notification on, blank or whitespace-only text raises onEmptyValueSet with
            // ClearInputField true and leaves the stored value as it is.
            if (IsEmpty() && _notifyOnEmpty)
            {
                onEmptyValueSet?.Invoke(this, new EmptyValueSetArgs(true));
                return;
            }

            // Text the helper cannot read as a float throws here rather than being ignored.
            if (!UnityHelper.TryGetInputFieldFloatValue(_inputField, out var value))
            {
                throw new InvalidOperationException($"Cannot get {typeof(float)} value from {nameof(_inputField)}");
            };

            // The private setter runs SetCurrentValue with events, so onInputChanged fires before
            // onInputCommitted. onInputCommitted still fires when the value was unchanged.
            CurrentValue = value;

            onInputCommitted?.Invoke(this, CurrentValue);
            RaiseOnValueChanged();
        }
    }

    public class EmptyValueSetArgs : EventArgs
    {
        public bool ClearInputField { get; }

        public EmptyValueSetArgs(bool clearInputField)
        {
            ClearInputField = clearInputField;
        }
    }
}
