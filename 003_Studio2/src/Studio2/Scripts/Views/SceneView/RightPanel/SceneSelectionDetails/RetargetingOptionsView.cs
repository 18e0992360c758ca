/*
 * Shows and edits the retargeting options of the selection in a collapsible details-panel section,
 * as the view half of a view and presenter pair. Awake creates a RetargetingOptionsPresenter,
 * subscribes to each slider, the thumb offset field and the thumb mirror dropdown, and fills the
 * dropdown list from the ThumbMirrorMode enum; OnDestroy disposes the presenter and removes the
 * same handlers. Changed events go to the presenter's Update requests and committed events to its
 * Commit requests. Data comes back only through SetRetargetingOptionsData, which HasContent and
 * the toggle properties read, and the Toggle methods ask the presenter to flip a flag rather than
 * changing it locally.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Abstractions.Generics;
using Entities.Components.Animation;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class RetargetingOptionsView : DetailsPanelSectionContentBase, IRetargetingOptionsView
    {
        [SerializeField]
        private SliderInputField _shoulderHeightSliderInputField;
        [SerializeField]
        private SliderInputField _shoulderShiftSliderInputField;
        [SerializeField]
        private SliderInputField _neckShiftSliderInputField;
        [SerializeField]
        private SliderInputField _armSpreadSliderInputField;
        [SerializeField]
        private SliderInputField _armPreRollSliderInputField;
        [SerializeField]
        private Vector3InputField _thumbRotationOffsetField;
        [SerializeField]
        private GenericDropdownField _thumbMirroModeDropdownField;

        /// <summary>
        /// Dropdown options in the order Enum.GetValues returns the ThumbMirrorMode members; an
        /// option's position in this list doubles as its enum value.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _thumbMirrorModes = new EventList<GenericDropdownOption>();

        private RetargetingOptionsData _retargetingOptionsData;

        /// <summary>
        /// Set through the StudioInject attribute instead of in code; this class only passes it on
        /// to the presenter.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_RETARGETING_OPTIONS;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_RETARGETING_OPTIONS;
        public override bool ShowDuringRecording { get; } = false;

        public IRetargetingOptionsPresenter Presenter { get; private set; }

        private Serilog.ILogger _logger;

        /// <summary>
        /// Index into _thumbMirrorModes of the selected mode; it starts at 0, so before any data
        /// arrives the first option counts as selected.
        /// </summary>
        private int _selectedThumbMirrorMode;

        /// <summary>
        /// Name of the selected option, which is the ToString text of the enum member.
        /// </summary>
        public string ThumbMirrorMode => _thumbMirrorModes[_selectedThumbMirrorMode].Name;

        #region Initialization

        /// <summary>
        /// base.Awake runs first, and the presenter is built before any handler is attached because
        /// each handler calls into Presenter.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<RetargetingOptionsView>().WithUnityContext(this);

            Presenter = new RetargetingOptionsPresenter(this, ScenePresenter.instance, _mixPanelTrackingManager, _logger);
            _shoulderHeightSliderInputField.onInputChanged += _shoulderHeightSliderInputField_onInputChanged;
            _shoulderHeightSliderInputField.onInputCommitted += _shoulderHeightSliderInputField_onInputCommitted;
            // All five sliders share the same range of -35 to 35.
            _shoulderHeightSliderInputField.SetMinMaxValues(-35, 35, false, false);
            _shoulderHeightSliderInputField.SetTooltipText("Adjust height offset of the shoulders of the retargeted Character in relation to the Actor");

            _shoulderShiftSliderInputField.onInputChanged += _shoulderShiftSliderInputField_onInputChanged;
            _shoulderShiftSliderInputField.onInputCommitted += _shoulderShiftSliderInputField_onInputCommitted;
            _shoulderShiftSliderInputField.SetMinMaxValues(-35, 35, false, false);
            _shoulderShiftSliderInputField.SetTooltipText("Adjust the forward/backward offset of the shoulders of the retargeted Character in relation to the Actor.");

            _neckShiftSliderInputField.onInputChanged += _neckShiftSliderInputField_onInputChanged;
            _neckShiftSliderInputField.onInputCommitted += _neckShiftSliderInputField_onInputCommitted;
            _neckShiftSliderInputField.SetMinMaxValues(-35, 35, false, false);
            _neckShiftSliderInputField.SetTooltipText("Adjust the forward/backward offset of the neck of the retargeted Character in relation to the Actor");

            _armSpreadSliderInputField.onInputChanged += _armSpreadSliderInputField_onInputChanged;
            _armSpreadSliderInputField.onInputCommitted += _armSpreadSliderInputField_onInputCommitted;
            _armSpreadSliderInputField.SetMinMaxValues(-35, 35, false, false);
            _armSpreadSliderInputField.SetTooltipText("Adjust the spread of the arms of the retargeted Character in relation to the Actor");

            _armPreRollSliderInputField.onInputChanged += _armPreRollSliderInputField_onInputChanged;
            _armPreRollSliderInputField.onInputCommitted += _armPreRollSliderInputField_onInputCommitted;
            _armPreRollSliderInputField.SetMinMaxValues(-35, 35, false, false);
            _armPreRollSliderInputField.SetTooltipText("Adjust the arms pre-roll of the retargeted Character in relation to the Actor");

            _thumbRotationOffsetField.onInputCommitted += _thumbRotationOffsetField_onInputCommitted;

            _thumbMirroModeDropdownField.onDropdownOpenRequest += _thumbMirroModeDropdownField_onDropdownOpenRequest;
            _thumbMirroModeDropdownField.onDropdownOptionSelected += _thumbMirroModeDropdownField_onDropdownOptionSelected;
            // Enum.GetValues returns the members sorted by value; because a list index is later
            // cast straight to ThumbMirrorMode, this mapping holds only while the enum's values
            // run 0, 1, 2 and so on without gaps.
            foreach (RetargetedSkinConfigurationsComponent.ThumbMirrorMode mode in Enum.GetValues(typeof(RetargetedSkinConfigurationsComponent.ThumbMirrorMode)))
            {
                _thumbMirrorModes.Add(new GenericDropdownOption(mode.ToString(), null, false, null, null));
            }
        }

        /// <summary>
        /// Disposes the presenter and detaches each handler added in Awake, so the fields no longer
        /// call into a disposed presenter.
        /// </summary>
        private void OnDestroy()
        {
            Presenter.Dispose();
            _shoulderHeightSliderInputField.onInputChanged -= _shoulderHeightSliderInputField_onInputChanged;
            _shoulderHeightSliderInputField.onInputCommitted -= _shoulderHeightSliderInputField_onInputCommitted;

            _shoulderShiftSliderInputField.onInputChanged -= _shoulderShiftSliderInputField_onInputChanged;
            _shoulderShiftSliderInputField.onInputCommitted -= _shoulderShiftSliderInputField_onInputCommitted;

            _neckShiftSliderInputField.onInputChanged -= _neckShiftSliderInputField_onInputChanged;
            _neckShiftSliderInputField.onInputCommitted -= _neckShiftSliderInputField_onInputCommitted;

            _armSpreadSliderInputField.onInputChanged -= _armSpreadSliderInputField_onInputChanged;
            _armSpreadSliderInputField.onInputCommitted -= _armSpreadSliderInputField_onInputCommitted;

            _armPreRollSliderInputField.onInputChanged -= _armPreRollSliderInputField_onInputChanged;
            _armPreRollSliderInputField.onInputCommitted -= _armPreRollSliderInputField_onInputCommitted;

            _thumbRotationOffsetField.onInputCommitted -= _thumbRotationOffsetField_onInputCommitted;

            _thumbMirroModeDropdownField.onDropdownOpenRequest -= _thumbMirroModeDropdownField_onDropdownOpenRequest;
            _thumbMirroModeDropdownField.onDropdownOptionSelected -= _thumbMirroModeDropdownField_onDropdownOptionSelected;
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Changed events forward intermediate values to the presenter's Update requests, while
        /// Committed events forward the final value to its Commit requests.
        /// </summary>
        private void _shoulderHeightSliderInputField_onInputChanged(object sender, float e)
        {
            Presenter.RequestUpdateShoulderHeightValue(e);
        }

        private void _shoulderHeightSliderInputField_onInputCommitted(object sender, float e)
        {
            Presenter.RequestCommitShoulderHeightValue(e);
        }

        private void _shoulderShiftSliderInputField_onInputChanged(object sender, float e)
        {
            Presenter.RequestUpdateShoulderShift(e);
        }

        private void _shoulderShiftSliderInputField_onInputCommitted(object sender, float e)
        {
            Presenter.RequestCommitShoulderShift(e);
        }

        private void _neckShiftSliderInputField_onInputChanged(object sender, float e)
        {
            Presenter.RequestUpdateNeckShift(e);
        }

        private void _neckShiftSliderInputField_onInputCommitted(object sender, float e)
        {
            Presenter.RequestCommitNeckShift(e);
        }

        private void _armSpreadSliderInputField_onInputChanged(object sender, float e)
        {
            Presenter.RequestUpdateArmSpread(e);
        }

        private void _armSpreadSliderInputField_onInputCommitted(object sender, float e)
        {
            Presenter.RequestCommitArmSpread(e);
        }

        private void _armPreRollSliderInputField_onInputChanged(object sender, float e)
        {
            Presenter.RequestUpdateArmPreRoll(e);
        }

        private void _armPreRollSliderInputField_onInputCommitted(object sender, float e)
        {
            Presenter.RequestCommitArmPreRoll(e);
        }

        /// <summary>
        /// The thumb offset only handles a commit event, and its value arrives as
        /// System.Numerics.Vector3 rather than UnityEngine.Vector3.
        /// </summary>
        private void _thumbRotationOffsetField_onInputCommitted(object sender, System.Numerics.Vector3 e)
        {
            Presenter.RequestCommitThumbAdjustment(e);
        }

        /// <summary>
        /// Stores the option's list position and sends it cast to ThumbMirrorMode; picking the
        /// second option, for example, sends the enum member whose value is 1.
        /// </summary>
        private void _thumbMirroModeDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            _selectedThumbMirrorMode = _thumbMirrorModes.IndexOf(e);
            Presenter.RequestCommitThumbMirrorMode((RetargetedSkinConfigurationsComponent.ThumbMirrorMode) _selectedThumbMirrorMode);
        }

        /// <summary>
        /// Rebuilds the dropdown from the full list each time it opens, marking the option at
        /// _selectedThumbMirrorMode as the current one.
        /// </summary>
        private void _thumbMirroModeDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            _thumbMirroModeDropdownField.InitializeDropdown(_thumbMirrorModes, _thumbMirrorModes[_selectedThumbMirrorMode], "");
        }
        #endregion

        /// <summary>
        /// Refreshing is left to the presenter; this view's displayed values change only when
        /// SetRetargetingOptionsData is called.
        /// </summary>
        public override void UpdateContent()
        {
            Presenter.SetUpPresenterData();
        }
        #region IOptionsView Implementation

        /// <summary>
        /// Stores the data and pushes its values into the fields. Slider values use
        /// SetValueWithoutNotify so that updating the display does not fire onInputChanged and send
        /// the same value back to the presenter. A disabled group keeps whatever values its fields
        /// showed before.
        /// </summary>
        public void SetRetargetingOptionsData(RetargetingOptionsData data)
        {
            _retargetingOptionsData = data;

            if (_retargetingOptionsData.shoulderCorrectionEnabled)
            {
                _shoulderHeightSliderInputField.SetValueWithoutNotify(_retargetingOptionsData.shoulderHeight);
                _shoulderShiftSliderInputField.SetValueWithoutNotify(_retargetingOptionsData.shoulderShift);
            }

            if (_retargetingOptionsData.neckCorrectionEnabled)
            {
                _neckShiftSliderInputField.SetValueWithoutNotify(_retargetingOptionsData.neckShift);
            }

            if (_retargetingOptionsData.armAdjustmentsEnabled)
            {
                _armSpreadSliderInputField.SetValueWithoutNotify(_retargetingOptionsData.armSpread);
                _armPreRollSliderInputField.SetValueWithoutNotify(_retargetingOptionsData.armPreRoll);
            }

            if (_retargetingOptionsData.thumbAdjustmentsEnabled)
            {
                _thumbRotationOffsetField.SetValue(_retargetingOptionsData.thumbRotationOffset);
                // Casting the enum to int gives the list index, the same index-equals-value rule
                // used when the list was filled.
                _selectedThumbMirrorMode = (int)_retargetingOptionsData.thumbMirrorMode;
            }

            // Notifies bindings so that HasContent and the toggle properties are read again.
            RaiseOnValueChanged();
        }
        #endregion

        /// <summary>
        /// These properties all read the data last passed to SetRetargetingOptionsData.
        /// </summary>
        public override bool HasContent => _retargetingOptionsData.HasRetargeting;
        public bool IsMirrorCharacterMeshEnabled => _retargetingOptionsData.mirrorCharacterMeshEnabled;
        public bool IsShoulderCorrectionEnabled => _retargetingOptionsData.shoulderCorrectionEnabled;
        public bool IsNeckCorrectionEnabled => _retargetingOptionsData.neckCorrectionEnabled;
        public bool IsRollExtractionEnabled => _retargetingOptionsData.rollExtractionEnabled;
        public bool IsAimForThumbsEnabled => _retargetingOptionsData.aimForThumbsEnabled;
        public bool IsArmAdjustmentsEnabled => _retargetingOptionsData.armAdjustmentsEnabled;
        public bool IsThumbAdjustmentsEnabled => _retargetingOptionsData.thumbAdjustmentsEnabled;

        /// <summary>
        /// Each toggle asks the presenter for the opposite of the current state instead of changing
        /// it here; the properties report the new state only once SetRetargetingOptionsData
        /// receives data that contains it.
        /// </summary>
        public void ToggleMirrorCharacterMesh()
        {
            Presenter.RequestSetMirrorCharacterMesh(!IsMirrorCharacterMeshEnabled);
        }

        public void ToggleShoulderAdjustments()
        {
            Presenter.RequestSetShoulderAdjustmentsState(!IsShoulderCorrectionEnabled);
        }

        public void ToggleNeckAdjustments()
        {
            Presenter.RequestSetNeckAdjustmentsState(!IsNeckCorrectionEnabled);
        }

        public void ToggleRollExtraction()
        {
            Presenter.RequestSetRollExtraction(!IsRollExtractionEnabled);
        }

        public void ToggleAimForThumbs()
        {
            Presenter.RequestSetAimForThumbs(!IsAimForThumbsEnabled);
        }

        public void ToggleArmAdjustments()
        {
            Presenter.RequestSetArmAdjustments(!IsArmAdjustmentsEnabled);
        }

        public void ToggleThumbAdjustments()
        {
            Presenter.RequestSetThumbAdjustments(!IsThumbAdjustmentsEnabled);
        }
    }
}
