/*
 * Edits a length that is stored in meters, through either one centimetre field or a pair of feet
 * and inches fields, picked by the player-pref measurement metric. Setting a value clamps it to
 * optional bounds and rewrites all three field texts, so switching units shows the same length,
 * and may raise onInputChanged. ApplyInputFieldValue reads back the fields of the selected metric
 * and raises onInputCommitted, onInputChanged or onEmptyValueSet depending on what was typed.
 * Bounds, error rules and placeholders are set by the owning code, and each change calls
 * RaiseOnValueChanged so bindings refresh. Submitting any field clears the UI selection shortly
 * afterwards.
 */
using System;
using System.Threading.Tasks;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Studio2.Scripts.Utilities.UiUtilities;
using static StudioRuntimeUnity;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    public class MeasurementInputField : SerializedPropertyBase
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private TMP_InputField _cmInputField;
        [SerializeField] private TMP_InputField _feetInputField;
        [SerializeField] private TMP_InputField _inchesInputField;

        /// <summary>
        /// Raised with the meters value after a complete typed entry is applied, and by
        /// ApplySliderValue.
        /// </summary>
        public event EventHandler<float> onInputCommitted;
        /// <summary>
        /// Raised when the value changes through the private setter, and with the unchanged value
        /// when an applied entry is empty or incomplete.
        /// </summary>
        public event EventHandler<float> onInputChanged;
        /// <summary>
        /// Raised only when an empty entry is applied while SetNotifyOnEmpty(true) is in effect.
        /// </summary>
        public event EventHandler<EmptyValueSetArgs> onEmptyValueSet;

        #region Input Field Helpers

        private const string DEFAULT_PLACEHOLDER_TEXT = "...";

        private string _cmPlaceholderText = DEFAULT_PLACEHOLDER_TEXT;
        private string _feetPlaceholderText = DEFAULT_PLACEHOLDER_TEXT;
        private string _inchesPlaceholderText = DEFAULT_PLACEHOLDER_TEXT;

        /// <summary>
        /// Null means no value. CurrentMetersValue reads it as 0.
        /// </summary>
        private float? _currentMetersValue;
        private bool _notifyOnEmpty;
        private bool _errorOnEmpty;
        private bool _errorOnIncomplete;

        /// <summary>
        /// Read from player prefs on every access, so IsEmpty, IsIncomplete and IsSelected follow a
        /// metric change at once.
        /// </summary>
        private MeasurementMetrics _metricType => playerPrefs.studioSettingsOptions.MeasurementMetric.Value;

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged += MeasurementMetric_onValueChanged;
            _cmInputField.onSubmit.AddListener(OnInputFieldSubmit);
            _feetInputField.onSubmit.AddListener(OnInputFieldSubmit);
            _inchesInputField.onSubmit.AddListener(OnInputFieldSubmit);
        }

        private void OnDestroy()
        {
            playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged -= MeasurementMetric_onValueChanged;
            _cmInputField.onSubmit.RemoveListener(OnInputFieldSubmit);
            _feetInputField.onSubmit.RemoveListener(OnInputFieldSubmit);
            _inchesInputField.onSubmit.RemoveListener(OnInputFieldSubmit);
        }

        #endregion

        #region Event Handlers

        private void MeasurementMetric_onValueChanged(object sender, MeasurementMetrics e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        #region Behaviour

        private void SetCurrentMetersValue(float value, bool invokeInputChanged)
        {
            // Compares the incoming, unclamped value with the stored, clamped one. A repeated
            // value is skipped only when clamping did not alter it the first time, and a stored
            // null never matches.
            if (_currentMetersValue.HasValue && _currentMetersValue.Value == value)
            {
                return;
            }

            _currentMetersValue = value;

            // The minimum is applied before the maximum. If both are enforced and min exceeds max,
            // max wins: with min 3 and max 2, a value of 1 becomes 3 and then 2.
            if (ClampToMinValue)
            {
                _currentMetersValue = Math.Max(_currentMetersValue.Value, MinMetersValue);
            }

            if (ClampToMaxValue)
            {
                _currentMetersValue = Math.Min(_currentMetersValue.Value, MaxMetersValue);
            }

            // All three texts are written whatever metric is selected, so switching units needs no
            // recalculation.
            MetersToConvertedStrings(_currentMetersValue.Value, out string cm, out string feet, out string inches);

            _cmInputField.text = cm;
            _feetInputField.text = feet;
            _inchesInputField.text = inches;

            if (invokeInputChanged)
            {
                onInputChanged?.Invoke(this, _currentMetersValue.Value);
            }

            // Bindings refresh even when onInputChanged is suppressed.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// For programmatic updates: the texts and bindings change, but listeners of onInputChanged
        /// are not told.
        /// </summary>
        public void SetCurrentMetersWithoutNotify(float value)
        {
            SetCurrentMetersValue(value, invokeInputChanged: false);
        }

        public void ClearCurrentMeters()
        {
            // Leaves the value null and every field blank, so IsEmpty becomes true and
            // CurrentMetersValue reads 0. The next set always goes through, because a null value
            // never matches.
            _currentMetersValue = null;

            _cmInputField.text = null;
            _feetInputField.text = null;
            _inchesInputField.text = null;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// The bounds are always stored, but they only clamp when the matching enforce flag is
        /// true, and only on later sets. The current value is not clamped again here.
        /// </summary>
        public void SetMinMaxMeters(float minMeters, float maxMeters, bool enforceMin = false, bool enforceMax = false)
        {
            MinMetersValue = minMeters;
            MaxMetersValue = maxMeters;
            ClampToMinValue = enforceMin;
            ClampToMaxValue = enforceMax;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only consulted by ApplyInputFieldValue, so no binding refresh is raised.
        /// </summary>
        public void SetNotifyOnEmpty(bool enabled)
        {
            _notifyOnEmpty = enabled;
        }

        public void SetErrorConditions(bool errorOnEmpty, bool errorOnIncomplete)
        {
            _errorOnEmpty = errorOnEmpty;
            _errorOnIncomplete = errorOnIncomplete;

            RaiseOnValueChanged();
        }

        #endregion

        #region UI Helpers and Properties

        public bool IsMetricSelected => _metricType == MeasurementMetrics.METRIC;
        public bool IsImperialSelected => _metricType == MeasurementMetrics.IMPERIAL;

        public bool ClampToMinValue { get; private set; }
        public bool ClampToMaxValue { get; private set; }

        /// <summary>
        /// For example, with errorOnIncomplete set, imperial input with feet "5" and inches blank
        /// reports an error.
        /// </summary>
        public bool HasError => (_errorOnEmpty && IsEmpty) || (_errorOnIncomplete && IsIncomplete);

        public bool IsEmpty
        {
            get
            {
                switch (_metricType)
                {
                    case MeasurementMetrics.METRIC:
                        return string.IsNullOrWhiteSpace(_cmInputField.text);
                    case MeasurementMetrics.IMPERIAL:
                        // In imperial, the input counts as empty only when both the feet and the
                        // inches fields are blank.
                        return string.IsNullOrWhiteSpace(_feetInputField.text) && string.IsNullOrWhiteSpace(_inchesInputField.text);
                    default:
                        throw new NotImplementedException(_metricType.ToString());
                }
            }
        }

        public bool IsIncomplete
        {
            get
            {
                switch (_metricType)
                {
                    case MeasurementMetrics.METRIC:
                        return false;
                    case MeasurementMetrics.IMPERIAL:
                        // Metric input is never incomplete. Imperial input is incomplete when one
                        // of the two fields is filled and the other is blank.
                        return !IsEmpty && (string.IsNullOrWhiteSpace(_feetInputField.text) || string.IsNullOrWhiteSpace(_inchesInputField.text));
                    default:
                        throw new NotImplementedException(_metricType.ToString());
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                switch (_metricType)
                {
                    case MeasurementMetrics.METRIC:
                        // Compares the EventSystem selection with the field or fields of the
                        // active metric only.
                        return EventSystem.current.currentSelectedGameObject == _cmInputField.gameObject;
                    case MeasurementMetrics.IMPERIAL:
                        return EventSystem.current.currentSelectedGameObject == _feetInputField.gameObject || EventSystem.current.currentSelectedGameObject == _inchesInputField.gameObject;
                    default:
                        throw new NotImplementedException(_metricType.ToString());
                }
            }
        }

        #endregion

        #region Properties and Bindings

        public string CmTextPlaceholder => _cmPlaceholderText;
        public string FeetTextPlaceholder => _feetPlaceholderText;
        public string InchesTextPlaceholder => _inchesPlaceholderText;

        public float CurrentMetersValue
        {
            get => _currentMetersValue ?? default;
            // Assigning through this property takes the full path: clamping, text rewrite and
            // onInputChanged.
            private set => SetCurrentMetersValue(value, invokeInputChanged: true);
        }

        public float MinMetersValue { get; private set; }

        public float MaxMetersValue { get; private set; }

        /// <summary>
        /// Commits the stored value as it is; nothing is read from the fields here.
        /// </summary>
        public void ApplySliderValue()
        {
            onInputCommitted?.Invoke(this, CurrentMetersValue);
            RaiseOnValueChanged();
        }

        public void ApplyInputFieldValue()
        {
            // Metric reports true and imperial false. The method then returns without
            // RaiseOnValueChanged.
            if (IsEmpty && _notifyOnEmpty)
            {
                bool isCmSelected;
                switch (_metricType)
                {
                    case MeasurementMetrics.METRIC:
                        isCmSelected = true;
                        break;
                    case MeasurementMetrics.IMPERIAL:
                        isCmSelected = false;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                onEmptyValueSet?.Invoke(this, new EmptyValueSetArgs(isCmSelected));

                return;
            }

            // For a complete entry, the text is parsed and converted to meters. If parsing fails,
            // the stored value stays as it was but is still committed below.
            if (!IsEmpty && !IsIncomplete)
            {
                switch (_metricType)
                {
                    case MeasurementMetrics.METRIC:
                        if (UnityHelper.TryGetInputFieldFloatValue(_cmInputField, out float respectedCm))
                        {
                            // The value is set before onInputCommitted fires, so listeners of
                            // onInputChanged see it first and the committed value is already
                            // clamped.
                            CurrentMetersValue = CmToMeters(respectedCm);
                        }
                        break;
                    case MeasurementMetrics.IMPERIAL:
                        if (UnityHelper.TryGetInputFieldFloatValue(_feetInputField, out float respectedFeet) &&
                            UnityHelper.TryGetInputFieldFloatValue(_inchesInputField, out float respectedInches))
                        {
                            CurrentMetersValue = FeetAndInchesToMeters(respectedFeet, respectedInches);
                        }
                        break;
                    default:
                        throw new NotImplementedException(_metricType.ToString());
                }

                onInputCommitted?.Invoke(this, CurrentMetersValue);
            }
            else
            {
                // An empty entry without notify, or an incomplete entry, only reports the
                // unchanged stored value.
                onInputChanged?.Invoke(this, CurrentMetersValue);
            }

            RaiseOnValueChanged();
        }

        #endregion

        #region Input Field Helpers

        public void ResetPlaceholderText()
        {
            SetPlaceholderText(DEFAULT_PLACEHOLDER_TEXT);
        }

        public void SetPlaceholderText(string placeholderText)
        {
            _cmPlaceholderText = placeholderText;
            _feetPlaceholderText = placeholderText;
            _inchesPlaceholderText = placeholderText;

            RaiseOnValueChanged();
        }

        public void SetPlaceholderText(float metersValue)
        {
            // Uses the same conversion as the field texts, so placeholders show the given length
            // in every unit.
            MetersToConvertedStrings(metersValue, out _cmPlaceholderText, out _feetPlaceholderText, out _inchesPlaceholderText);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Feet come back as a whole number shown with zero decimals, and the inches text uses the
        /// helper's default precision.
        /// </summary>
        private void MetersToConvertedStrings(float metersValue, out string cmText, out string feetText, out string inchesText)
        {
            cmText = GetMetricMeasurementString(metersValue);

            MetersToFeetAndInches(metersValue, out int feet, out float inches);
            feetText = GetMeasurementString(feet, decimalPlaces: 0);
            inchesText = GetMeasurementString(inches);
        }


        /// <summary>
        /// Async void, so errors cannot reach the caller; they are caught and shown in an error
        /// popup. Deselection runs after a 1 ms delay rather than inside the submit callback.
        /// </summary>
        private async void OnInputFieldSubmit(string value)
        {
            try
            {
                await Task.Delay(1);
                EventSystem.current.SetSelectedGameObject(null);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.INPUT_FIELD_SUBMIT_FAILED, e);
            }
        }

        #endregion
    }
}
