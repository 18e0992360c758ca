/*
 * Edits the face-capture correction settings of the selected constraint for a details-panel UI,
 * through a working _corrections value that bound properties read and setters write.
 * UpdateSelectedAction fetches the constraint, actor clip and component from ScenePresenter and
 * subscribes to the constraint's configuration-changed event, which reloads _corrections. Sliders
 * follow a two-step order: a Set call writes _corrections and raises a value change for live
 * display, then the matching Finalize call sends the previous and new value to ScenePresenter.
 * Toggles and reset actions change _corrections first and then hand the affected filter to
 * ScenePresenter. Hover and click flags only decide tooltip visibility.
 */
using System;
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Components.LiveInput;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class FaceCaptureEntry : SerializedPropertyBase
    {
        /// <summary>
        /// Selection state filled by UpdateSelectedAction; all three are null when no face-capture
        /// constraint is selected, and a null _component hides the modifier section through
        /// ShowFaceCaptureModifiers.
        /// </summary>
        private FaceCaptureComponent _component;
        private FaceCaptureConstraint _constraint;
        /// <summary>
        /// Working configuration that the UI getters read and the setters edit; it is assigned only
        /// from _constraint.Configuration, on selection and whenever the constraint reports a
        /// change.
        /// </summary>
        private FaceCorrectionConfiguration _corrections;
        private IActorClip                  _actorClip;

        #region Tooltips States
        /// <summary>
        /// Each tooltip has a hovered and a clicked flag and stays visible while either is true, so
        /// losing hover does not hide a tooltip that is still clicked.
        /// </summary>
        private bool _eyesHovered;
        private bool _eyesClicked;
        private bool _browsHovered;
        private bool _browsClicked;
        private bool _jawHovered;
        private bool _jawClicked;
        private bool _mouthHovered;
        private bool _mouthClicked;
        private bool _blinkLHovered;
        private bool _blinkLClicked;
        private bool _blinkRHovered;
        private bool _blinkRClicked;
        private bool _syncEyesThresholdHovered;
        private bool _syncEyesThresholdClicked;
        #endregion

        #region Visibility Properties
        public bool ShowFaceCaptureModifiers => _component != null;
        /// <summary>
        /// The null-conditional with a false fallback hides the toggle when no component is
        /// selected instead of throwing.
        /// </summary>
        public bool ShowAutoCorrectionsToggle => _component?.SupportsAutoCorrections ?? false;
        /// <summary>
        /// A reset button appears only when its group is switched on and at least one value in the
        /// group differs from FaceCorrectionConfiguration.DEFAULT; turning modifiers off hides the
        /// expressions reset button even if EyesMult has been changed.
        /// </summary>
        public bool ShowExpressionsResetButton => FaceApplyCorrections && HasModifiersValuesChanged();
        public bool ShowBlinkRangeResetButton => FaceApplyEyesBlinkRange && HasBlinkRangeValuesChanged();
        public bool ShowSyncEyesResetButton => FaceSyncEyes && HasSyncEyesValuesChanged();

        public bool ShowEyesValueTooltip => _eyesClicked || _eyesHovered;
        public bool ShowBrowsValueTooltip => _browsClicked || _browsHovered;
        public bool ShowJawValueTooltip => _jawClicked || _jawHovered;
        public bool ShowMouthValueTooltip => _mouthClicked || _mouthHovered;
        public bool ShowBlinkLValueTooltip => _blinkLClicked || _blinkLHovered;
        public bool ShowBlinkRValueTooltip => _blinkRClicked || _blinkRHovered;
        public bool ShowSyncEyesThresholdTooltip => _syncEyesThresholdClicked || _syncEyesThresholdHovered;
        #endregion

        #region UI Properties
        public string DeviceName { get; private set; }

        public float FaceBrowsModifier => _corrections.BrowsMult;
        public float FaceEyesModifier => _corrections.EyesMult;
        public float FaceJawModifier => _corrections.JawMult;
        public float FaceMouthModifier => _corrections.MouthMult;
        public float LeftBlinkingDeadZone => _corrections.LeftBlinkingDeadZone;
        public float LeftBlinkingMax => _corrections.LeftBlinkingMax;
        public float RightBlinkingDeadZone => _corrections.RightBlinkingDeadZone;
        public float RightBlinkingMax => _corrections.RightBlinkingMax;
        public float SyncEyesThreshold => _corrections.SyncEyesThreshold;

        /// <summary>
        /// P0 formats a fraction as a whole percentage, so a multiplier of 1.25 is shown as 125 %,
        /// with spacing and symbol following the current culture.
        /// </summary>
        public string BrowsValueString => $"{_corrections.BrowsMult:P0}";
        public string EyesValueString => $"{_corrections.EyesMult:P0}";
        public string JawValueString => $"{_corrections.JawMult:P0}";
        public string MouthValueString => $"{_corrections.MouthMult:P0}";
        public string EyeLeftBlinkDeadZoneString => $"{_corrections.LeftBlinkingDeadZone:P0}";
        public string EyeRightBlinkDeadZoneString => $"{_corrections.RightBlinkingDeadZone:P0}";
        public string EyeLeftBlinkMaxString => $"{_corrections.LeftBlinkingMax:P0}";
        public string EyeRightBlinkMaxString => $"{_corrections.RightBlinkingMax:P0}";
        /// <summary>
        /// The threshold is divided by 100 before P0 multiplies it back, treating the stored value
        /// as already being in percent: 40 becomes 0.4 and is shown as 40 %.
        /// </summary>
        public string SyncEyesThresholdString => $"{_corrections.SyncEyesThreshold / 100f:P0}";
        #endregion

        /// <summary>
        /// Rebinds to the current selection. The handler is removed from the old constraint first,
        /// so it can no longer push its configuration into this entry, and the fields are cleared
        /// so a failed lookup leaves no stale clip, component or device name.
        /// </summary>
        public void UpdateSelectedAction()
        {
            if (_constraint != null)
            {
                _constraint.onConfigurationChanged -= FaceCaptureConstraints_onConfigurationChanged;
            }

            _component = null;
            _constraint = null;
            _actorClip = null;
            DeviceName = null;

            // The out parameters write straight into the fields; subscribing and loading
            // _corrections happen only when the lookup succeeds.
            if (ScenePresenter.instance.TryGetSelectedFaceCaptureConstraint(out _constraint, out _actorClip, out _component))
            {
                _constraint.onConfigurationChanged += FaceCaptureConstraints_onConfigurationChanged;

                // Update the helper corrections field
                _corrections = _constraint.Configuration;

                // Device name
                DeviceName = InputDeviceUtilities.GetDisplayName(_component, true);
            }

            // Raised whether or not a constraint was found, so bound UI also refreshes when the
            // selection is cleared.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Reloads _corrections from the constraint whenever its configuration changes and notifies
        /// bound UI; this relies on _constraint still being the constraint that was subscribed to,
        /// which UpdateSelectedAction keeps true by unsubscribing before replacing it.
        /// </summary>
        private void FaceCaptureConstraints_onConfigurationChanged(object sender, EventArgs e)
        {
            _corrections = _constraint.Configuration;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Compares the working configuration with DEFAULT through its Equals implementation.
        /// </summary>
        public bool AreDefaultValues()
        {
            return _corrections.Equals(FaceCorrectionConfiguration.DEFAULT);
        }

        #region Setters: UI -> _Corrections

        #region General Filters
        /// <summary>
        /// Passes the working configuration, whose group values the caller has already set to their
        /// defaults, along with the filter that names the group.
        /// </summary>
        private void OnFilterModifierValuesReset(ActorFaceFilters filter)
        {
            ScenePresenter.instance.ResetFaceCaptureCorrectionsFilterValues(_actorClip, _corrections, filter, _component);
        }

        /// <summary>
        /// Sends the filter's on/off state as read back from _corrections after the caller flipped
        /// it, so the presenter receives the new state.
        /// </summary>
        private void OnFilterValueChanged(ActorFaceFilters filter)
        {
            ScenePresenter.instance.SetFaceCaptureCorrectionFilter(_actorClip, _corrections, filter, GetCorrectionsValue(filter), _component);
        }

        /// <summary>
        /// Maps a filter to its boolean flag in _corrections; the float overload below handles
        /// modifiers and is chosen by the enum type of the argument. A filter without a case throws
        /// NotImplementedException, so a new ActorFaceFilters member needs a case here.
        /// </summary>
        private bool GetCorrectionsValue(ActorFaceFilters filter)
        {
            bool currentVal;

            switch (filter)
            {
                case ActorFaceFilters.SYNC_EYES:
                    currentVal = _corrections.IsApplyEyesSync;
                    break;
                case ActorFaceFilters.EXPRESSION_MODIFIERS:
                    currentVal = _corrections.ApplyMultipliers;
                    break;
                case ActorFaceFilters.BLINK_RANGE:
                    currentVal = _corrections.ApplyEyeBlinkRange;
                    break;
                case ActorFaceFilters.AUTO_CORRECTIONS:
                    currentVal = _corrections.ApplyAutoCorrections;
                    break;
                default:
                    throw new NotImplementedException(filter.ToString());
            }

            return currentVal;
        }
        #endregion

        #region Modifiers
        /// <summary>
        /// Sends the constraint's stored value as the previous value and the edited _corrections
        /// value as the new one; Finalize methods call this after the slider's Set calls have
        /// written _corrections.
        /// </summary>
        private void OnModifierValueChanged(ActorFaceModifiers modifier)
        {
            ScenePresenter.instance.SetFaceCaptureCorrectionModifier(_actorClip, _corrections, modifier, GetPrevCorrectionsValue(modifier), GetCorrectionsValue(modifier), _component);
        }

        /// <summary>
        /// The blink-range modifiers map only to the Max values; the dead-zone values can be read
        /// through properties but have no setter or modifier case in this class.
        /// </summary>
        private float GetCorrectionsValue(ActorFaceModifiers modifier)
        {
            float currentVal;
            switch (modifier)
            {
                case ActorFaceModifiers.EYES:
                    currentVal = _corrections.EyesMult;
                    break;
                case ActorFaceModifiers.BROWS:
                    currentVal = _corrections.BrowsMult;
                    break;
                case ActorFaceModifiers.JAW:
                    currentVal = _corrections.JawMult;
                    break;
                case ActorFaceModifiers.MOUTH:
                    currentVal = _corrections.MouthMult;
                    break;

                case ActorFaceModifiers.BLINK_RANGE_L:
                    currentVal = _corrections.LeftBlinkingMax;
                    break;
                case ActorFaceModifiers.BLINK_RANGE_R:
                    currentVal = _corrections.RightBlinkingMax;
                    break;
                case ActorFaceModifiers.SYNC_EYES_THRESHOLD:
                    currentVal = _corrections.SyncEyesThreshold;
                    break;
                default:
                    throw new NotImplementedException(modifier.ToString());
            }

            return currentVal;
        }

        /// <summary>
        /// Same mapping as GetCorrectionsValue, but it reads from _constraint.Configuration instead
        /// of _corrections, giving the presenter the constraint's value as the previous value of
        /// the change.
        /// </summary>
        private float GetPrevCorrectionsValue(ActorFaceModifiers modifier)
        {
            float prevVal;
            switch (modifier)
            {
                case ActorFaceModifiers.EYES:
                    prevVal = _constraint.Configuration.EyesMult;
                    break;
                case ActorFaceModifiers.BROWS:
                    prevVal = _constraint.Configuration.BrowsMult;
                    break;
                case ActorFaceModifiers.JAW:
                    prevVal = _constraint.Configuration.JawMult;
                    break;
                case ActorFaceModifiers.MOUTH:
                    prevVal = _constraint.Configuration.MouthMult;
                    break;

                case ActorFaceModifiers.BLINK_RANGE_L:
                    prevVal = _constraint.Configuration.LeftBlinkingMax;
                    break;
                case ActorFaceModifiers.BLINK_RANGE_R:
                    prevVal = _constraint.Configuration.RightBlinkingMax;
                    break;
                case ActorFaceModifiers.SYNC_EYES_THRESHOLD:
                    prevVal = _constraint.Configuration.SyncEyesThreshold;
                    break;
                default:
                    throw new NotImplementedException(modifier.ToString());
            }

            return prevVal;
        }
        #endregion

        #region Has Signals Changed
        /// <summary>
        /// Uses exact float inequality, so a multiplier even 0.0001 away from its default counts as
        /// changed and keeps the reset button visible.
        /// </summary>
        private bool HasModifiersValuesChanged()
        {
            return (_corrections.EyesMult != FaceCorrectionConfiguration.DEFAULT.EyesMult ||
                    _corrections.BrowsMult != FaceCorrectionConfiguration.DEFAULT.BrowsMult ||
                    _corrections.JawMult != FaceCorrectionConfiguration.DEFAULT.JawMult ||
                    _corrections.MouthMult != FaceCorrectionConfiguration.DEFAULT.MouthMult);
        }

        /// <summary>
        /// Only the Max values are compared; dead zones never affect the blink-range reset button.
        /// </summary>
        private bool HasBlinkRangeValuesChanged()
        {
            return (_corrections.LeftBlinkingMax != FaceCorrectionConfiguration.DEFAULT.LeftBlinkingMax ||
                    _corrections.RightBlinkingMax != FaceCorrectionConfiguration.DEFAULT.RightBlinkingMax);
        }

        private bool HasSyncEyesValuesChanged()
        {
            return (_corrections.SyncEyesThreshold != FaceCorrectionConfiguration.DEFAULT.SyncEyesThreshold);
        }
        #endregion

        #region Toggles
        /// <summary>
        /// These getters read straight from _corrections, so they show a flip as soon as a Toggle
        /// method writes it.
        /// </summary>
        public bool FaceApplyCorrections => _corrections.ApplyMultipliers;
        public bool FaceApplyAutoCorrections => _corrections.ApplyAutoCorrections;
        public bool FaceSyncEyes => _corrections.IsApplyEyesSync;
        public bool FaceApplyEyesCalibration => _corrections.IsCalibrationRunning;
        public bool FaceApplyEyesBlinkRange => _corrections.ApplyEyeBlinkRange;

        /// <summary>
        /// Each toggle flips the flag locally and then sends the new state for its filter; the flip
        /// must come first because OnFilterValueChanged reads the value back from _corrections.
        /// </summary>
        public void ToggleApplyCorrectionsFace()
        {
            _corrections.ApplyMultipliers = !_corrections.ApplyMultipliers;
            OnFilterValueChanged(ActorFaceFilters.EXPRESSION_MODIFIERS);
        }

        public void ToggleApplyAutoCorrections()
        {
            _corrections.ApplyAutoCorrections = !_corrections.ApplyAutoCorrections;
            OnFilterValueChanged(ActorFaceFilters.AUTO_CORRECTIONS);
        }

        public void ToggleSyncEyes()
        {
            _corrections.IsApplyEyesSync = !_corrections.IsApplyEyesSync;
            OnFilterValueChanged(ActorFaceFilters.SYNC_EYES);
        }

        public void ToggleApplyEyeBlinkRange()
        {
            _corrections.ApplyEyeBlinkRange = !_corrections.ApplyEyeBlinkRange;
            OnFilterValueChanged(ActorFaceFilters.BLINK_RANGE);
        }
        #endregion

        #region Values
        /// <summary>
        /// Set methods only update the working value and notify bound UI, so they can run on every
        /// slider step; nothing reaches ScenePresenter until the matching Finalize method is
        /// called.
        /// </summary>
        public void SetBrowsModifier(float val)
        {
            _corrections.BrowsMult = val;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Pushes the brows value to ScenePresenter with the constraint's value as the previous
        /// one; it should follow SetBrowsModifier.
        /// </summary>
        public void FinalizeBrowsModifier()
        {
            OnModifierValueChanged(ActorFaceModifiers.BROWS);
        }

        public void SetEyesModifier(float val)
        {
            _corrections.EyesMult = val;
            RaiseOnValueChanged();
        }

        public void FinalizeEyesModifier()
        {
            OnModifierValueChanged(ActorFaceModifiers.EYES);
        }

        public void SetJawModifier(float val)
        {
            _corrections.JawMult = val;
            RaiseOnValueChanged();
        }

        public void FinalizeJawModifier()
        {
            OnModifierValueChanged(ActorFaceModifiers.JAW);
        }

        public void SetMouthModifier(float val)
        {
            _corrections.MouthMult = val;
            RaiseOnValueChanged();
        }

        public void FinalizeMouthModifier()
        {
            OnModifierValueChanged(ActorFaceModifiers.MOUTH);
        }

        public void SetLeftBlinkingMax(float val)
        {
            _corrections.LeftBlinkingMax = val;
            RaiseOnValueChanged();
        }

        public void FinalizeLeftBlinkingMax()
        {
            OnModifierValueChanged(ActorFaceModifiers.BLINK_RANGE_L);
        }

        public void SetRightBlinkingMax(float val)
        {
            _corrections.RightBlinkingMax = val;
            RaiseOnValueChanged();
        }

        public void FinalizeRightBlinkingMax()
        {
            OnModifierValueChanged(ActorFaceModifiers.BLINK_RANGE_R);
        }

        /// <summary>
        /// Unlike the multipliers, this value is not a fraction; SyncEyesThresholdString divides it
        /// by 100 for display.
        /// </summary>
        public void SetSyncEyesThreshold(float val)
        {
            _corrections.SyncEyesThreshold = val;
            RaiseOnValueChanged();
        }

        public void FinalizeSyncEyesThreshold()
        {
            OnModifierValueChanged(ActorFaceModifiers.SYNC_EYES_THRESHOLD);
        }
        #endregion

        #region Tooltips
        /// <summary>
        /// Tooltip setters store the flag and raise a change so that the matching Show...Tooltip
        /// property is read again.
        /// </summary>
        public void SetEyesHovered(bool value)
        {
            _eyesHovered = value;
            RaiseOnValueChanged();
        }

        public void SetEyesClicked(bool value)
        {
            _eyesClicked = value;
            RaiseOnValueChanged();
        }

        public void SetBrowsHovered(bool value)
        {
            _browsHovered = value;
            RaiseOnValueChanged();
        }

        public void SetBrowsClicked(bool value)
        {
            _browsClicked = value;
            RaiseOnValueChanged();
        }

        public void SetJawHovered(bool value)
        {
            _jawHovered = value;
            RaiseOnValueChanged();
        }

        public void SetJawClicked(bool value)
        {
            _jawClicked = value;
            RaiseOnValueChanged();
        }

        public void SetMouthHovered(bool value)
        {
            _mouthHovered = value;
            RaiseOnValueChanged();
        }

        public void SetMouthClicked(bool value)
        {
            _mouthClicked = value;
            RaiseOnValueChanged();
        }

        public void SetBlinkLHovered(bool value)
        {
            _blinkLHovered = value;
            RaiseOnValueChanged();
        }

        public void SetBlinkLClicked(bool value)
        {
            _blinkLClicked = value;
            RaiseOnValueChanged();
        }

        public void SetBlinkRHovered(bool value)
        {
            _blinkRHovered = value;
            RaiseOnValueChanged();
        }

        public void SetBlinkRClicked(bool value)
        {
            _blinkRClicked = value;
            RaiseOnValueChanged();
        }

        public void SetSyncEyesThresholdHovered(bool value)
        {
            _syncEyesThresholdHovered = value;
            RaiseOnValueChanged();
        }

        public void SetSyncEyesThresholdClicked(bool value)
        {
            _syncEyesThresholdClicked = value;
            RaiseOnValueChanged();
        }

        #endregion

        #endregion

        /// <summary>
        /// Hands the whole reset to ScenePresenter without touching _corrections; local values
        /// change only when the constraint raises onConfigurationChanged or the selection is read
        /// again, the only places _corrections is reassigned.
        /// </summary>
        public void ResetFaceFiltersToDefault()
        {
            ScenePresenter.instance.ResetFaceCaptureCorrections(_actorClip, _component);
        }

        /// <summary>
        /// Writes the four multiplier defaults into _corrections first, so the presenter receives
        /// values that are already reset together with the EXPRESSION_MODIFIERS filter; the toggle
        /// flags keep their state.
        /// </summary>
        public void ResetModifierValues()
        {
            // Modifiers
            _corrections.EyesMult = FaceCorrectionConfiguration.DEFAULT.EyesMult;
            _corrections.BrowsMult = FaceCorrectionConfiguration.DEFAULT.BrowsMult;
            _corrections.JawMult = FaceCorrectionConfiguration.DEFAULT.JawMult;
            _corrections.MouthMult = FaceCorrectionConfiguration.DEFAULT.MouthMult;

            OnFilterModifierValuesReset(ActorFaceFilters.EXPRESSION_MODIFIERS);
        }

        /// <summary>
        /// Resets the Max values of both eyes only; dead zones keep their current values.
        /// </summary>
        public void ResetBlinkRangeValues()
        {
            // Eye Blink Range
            _corrections.LeftBlinkingMax = FaceCorrectionConfiguration.DEFAULT.LeftBlinkingMax;
            _corrections.RightBlinkingMax = FaceCorrectionConfiguration.DEFAULT.RightBlinkingMax;

            OnFilterModifierValuesReset(ActorFaceFilters.BLINK_RANGE);
        }

        /// <summary>
        /// Resets the threshold only; IsApplyEyesSync keeps its state.
        /// </summary>
        public void ResetSyncEyesValues()
        {
            // Sync Eyes
            _corrections.SyncEyesThreshold = FaceCorrectionConfiguration.DEFAULT.SyncEyesThreshold;

            OnFilterModifierValuesReset(ActorFaceFilters.SYNC_EYES);
        }
    }
}
