/*
 * Serves the retargeting options view from a RetargetedSkinConfigurationsComponent that
 * SetUpPresenterData looks up again on every retargeting change the scene presenter reports. Every
 * request goes through Apply, which changes the component, notifies its world and refreshes the
 * view; toggle and commit requests then also send a tracking event, while update requests do not.
 * Float options are clamped to the RetargetingOptionsData ranges before they are stored. Dispose
 * must be called to drop the event subscription.
 */
using System;
using System.Numerics;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Components.Animation;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Serilog;
using static Entities.Components.Animation.RetargetedSkinConfigurationsComponent;

namespace Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters
{
    /// <summary>Retargeting options of the character the selected actor drives: reads and writes the character's
    /// RetargetedSkinConfigurationsComponent and hands the view a RetargetingOptionsData snapshot.</summary>
    public class RetargetingOptionsPresenter : IRetargetingOptionsPresenter
    {
        public IRetargetingOptionsView View { get; }

        /// <summary>
        /// Supplies the selected retargeted actor and the change event that drives every refresh.
        /// </summary>
        private readonly ScenePresenter _scenePresenter;
        /// <summary>
        /// The tracking manager and the logger may be null; every use of them is null-conditional.
        /// </summary>
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Null when no retargeted actor is selected or its character has no configurations, and
        /// every request is then ignored; only SetUpPresenterData sets it.
        /// </summary>
        private RetargetedSkinConfigurationsComponent _configurations;

        public RetargetingOptionsPresenter(IRetargetingOptionsView view, ScenePresenter scenePresenter, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger)
        {
            View = view;
            _scenePresenter = scenePresenter;
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _logger = logger;

            // The constructor reads no data, so the view stays empty until the first change event
            // or an explicit SetUpPresenterData call.
            _scenePresenter.onActorRetargetingChanged += ScenePresenter_onActorRetargetingChanged;
        }

        public void Dispose()
        {
            // Without this the scene presenter keeps calling into the disposed presenter and holds
            // it alive.
            _scenePresenter.onActorRetargetingChanged -= ScenePresenter_onActorRetargetingChanged;
        }

        private void ScenePresenter_onActorRetargetingChanged(object sender, ActorRetargetingChangedEventArgs e)
        {
            // The event args are not read; any change triggers a full lookup.
            SetUpPresenterData();
        }

        public void SetUpPresenterData()
        {
            // Cleared first, so when the selection is gone or the lookup fails, later requests
            // cannot write to the previous character's component.
            _configurations = null;
            if (_scenePresenter.TryGetSelectedRetargetedActor(out _, out RetargetedSkinSourceComponent source))
            {
                // Follows the source's target to the root of its entity and searches from there; a
                // null component or entity yields null.
                _configurations = source.target.component?.entity?.root.GetComponentInChildren<RetargetedSkinConfigurationsComponent>();
                if (_configurations == null)
                    _logger?.Warning("The character retargeted to the selected actor has no retargeting configurations");
            }
            // Runs on both paths, so losing the selection empties the view.
            UpdateView();
        }

        private void UpdateView()
        {
            var c = _configurations;
            // With no configurations the view gets a fresh RetargetingOptionsData without
            // HasRetargeting set; otherwise every option is copied from the component.
            View.SetRetargetingOptionsData(c == null ? new RetargetingOptionsData() : new RetargetingOptionsData
            {
                HasRetargeting = true,
                shoulderHeight = c.shoulderHeight,
                shoulderShift = c.shoulderShift,
                neckShift = c.neckShift,
                armSpread = c.armSpread,
                armPreRoll = c.armPreRoll,
                shoulderCorrectionEnabled = c.shoulderCorrectionEnabled,
                neckCorrectionEnabled = c.neckCorrectionEnabled,
                mirrorCharacterMeshEnabled = c.mirrorCharacterMeshEnabled,
                rollExtractionEnabled = c.rollExtractionEnabled,
                aimForThumbsEnabled = c.aimForThumbsEnabled,
                armAdjustmentsEnabled = c.armAdjustmentsEnabled,
                thumbAdjustmentsEnabled = c.thumbAdjustmentsEnabled,
                thumbRotationOffset = c.thumbRotationOffset,
                thumbMirrorMode = c.thumbMirrorMode,
            });
        }

        /// <summary>Applies a change to the configurations, reports it to the world and refreshes the view;
        /// false when no retargeted character is selected.</summary>
        private bool Apply(Action<RetargetedSkinConfigurationsComponent> change, string propertyName)
        {
            // Shared by every request: with nothing loaded the change is dropped and false tells
            // the caller to skip tracking.
            if (_configurations == null)
                return false;
            change(_configurations);
            // The world is told after the value is set and is given the property name; with no
            // entity or world the change is stored but not reported.
            _configurations.entity?.world?.NotifyComponentPropertyValueChanged(_configurations, propertyName);
            // Refreshing from the component shows the stored value: a shoulder height above
            // SHOULDER_HEIGHT_MAX_VALUE is stored and displayed as that maximum.
            UpdateView();
            return true;
        }

        /// <summary>
        /// Toggle and Commit track only when Apply made the change, so nothing is tracked while no
        /// character is selected.
        /// </summary>
        private void Toggle(Action<RetargetedSkinConfigurationsComponent> change, string propertyName, RetargetingConfigurations option, bool state)
        {
            if (Apply(change, propertyName))
                _mixPanelTrackingManager?.TrackRetargetingOptionUpdated(option, state);
        }

        private void Commit(Action<RetargetedSkinConfigurationsComponent> change, string propertyName, RetargetingConfigurations option, float value)
        {
            if (Apply(change, propertyName))
                _mixPanelTrackingManager?.TrackRetargetingOptionConfigured(option, value);
        }

        private static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        /// <summary>
        /// Each helper clamps into its option's range from RetargetingOptionsData, and the update
        /// and commit requests of one option share it, so both store the same value.
        /// </summary>
        private static float ShoulderHeight(float v) => Clamp(v, RetargetingOptionsData.SHOULDER_HEIGHT_MIN_VALUE, RetargetingOptionsData.SHOULDER_HEIGHT_MAX_VALUE);
        private static float ShoulderShift(float v) => Clamp(v, RetargetingOptionsData.SHOULDER_SHIFT_MIN_VALUE, RetargetingOptionsData.SHOULDER_SHIFT_MAX_VALUE);
        private static float NeckShift(float v) => Clamp(v, RetargetingOptionsData.NECK_SHIFT_MIN_VALUE, RetargetingOptionsData.NECK_SHIFT_MAX_VALUE);
        private static float ArmSpread(float v) => Clamp(v, RetargetingOptionsData.ARM_SPREAD_MIN_VALUE, RetargetingOptionsData.ARM_SPREAD_MAX_VALUE);
        private static float ArmPreRoll(float v) => Clamp(v, RetargetingOptionsData.ARM_PRE_ROLL_MIN_VALUE, RetargetingOptionsData.ARM_PRE_ROLL_MAX_VALUE);

        /// <summary>
        /// Each toggle request sets one flag and tracks the option with its new state.
        /// </summary>
        public void RequestSetMirrorCharacterMesh(bool state) =>
            Toggle(c => c.mirrorCharacterMeshEnabled = state, nameof(RetargetedSkinConfigurationsComponent.mirrorCharacterMeshEnabled), RetargetingConfigurations.MIRROR_CHARACTER_MESH, state);

        public void RequestSetRollExtraction(bool state) =>
            Toggle(c => c.rollExtractionEnabled = state, nameof(RetargetedSkinConfigurationsComponent.rollExtractionEnabled), RetargetingConfigurations.ROLL_EXTRACTION, state);

        public void RequestSetAimForThumbs(bool state) =>
            Toggle(c => c.aimForThumbsEnabled = state, nameof(RetargetedSkinConfigurationsComponent.aimForThumbsEnabled), RetargetingConfigurations.AIM_FOR_THUMBS, state);

        public void RequestSetShoulderAdjustmentsState(bool state) =>
            Toggle(c => c.shoulderCorrectionEnabled = state, nameof(RetargetedSkinConfigurationsComponent.shoulderCorrectionEnabled), RetargetingConfigurations.SHOULDER_CORRECTION, state);

        public void RequestSetNeckAdjustmentsState(bool state) =>
            Toggle(c => c.neckCorrectionEnabled = state, nameof(RetargetedSkinConfigurationsComponent.neckCorrectionEnabled), RetargetingConfigurations.NECK_CORRECTION, state);

        public void RequestSetArmAdjustments(bool state) =>
            Toggle(c => c.armAdjustmentsEnabled = state, nameof(RetargetedSkinConfigurationsComponent.armAdjustmentsEnabled), RetargetingConfigurations.ARM_ADJUSTMENTS, state);

        public void RequestSetThumbAdjustments(bool state) =>
            Toggle(c => c.thumbAdjustmentsEnabled = state, nameof(RetargetedSkinConfigurationsComponent.thumbAdjustmentsEnabled), RetargetingConfigurations.THUMB_ADJUSTMENTS, state);

        /// <summary>
        /// Update requests store and report the clamped value but send no tracking event; the
        /// matching commit request does the same and also tracks it.
        /// </summary>
        public void RequestUpdateShoulderHeightValue(float shoulderHeight) =>
            Apply(c => c.shoulderHeight = ShoulderHeight(shoulderHeight), nameof(RetargetedSkinConfigurationsComponent.shoulderHeight));

        /// <summary>
        /// The clamp runs again for the tracked value, so the tracked number equals the stored one.
        /// </summary>
        public void RequestCommitShoulderHeightValue(float shoulderHeight) =>
            Commit(c => c.shoulderHeight = ShoulderHeight(shoulderHeight), nameof(RetargetedSkinConfigurationsComponent.shoulderHeight), RetargetingConfigurations.SHOULDER_CORRECTION_HEIGHT, ShoulderHeight(shoulderHeight));

        public void RequestUpdateShoulderShift(float shoulderShift) =>
            Apply(c => c.shoulderShift = ShoulderShift(shoulderShift), nameof(RetargetedSkinConfigurationsComponent.shoulderShift));

        public void RequestCommitShoulderShift(float shoulderShift) =>
            Commit(c => c.shoulderShift = ShoulderShift(shoulderShift), nameof(RetargetedSkinConfigurationsComponent.shoulderShift), RetargetingConfigurations.SHOULDER_CORRECTION_SHIFT, ShoulderShift(shoulderShift));

        public void RequestUpdateNeckShift(float neckShift) =>
            Apply(c => c.neckShift = NeckShift(neckShift), nameof(RetargetedSkinConfigurationsComponent.neckShift));

        public void RequestCommitNeckShift(float neckShift) =>
            Commit(c => c.neckShift = NeckShift(neckShift), nameof(RetargetedSkinConfigurationsComponent.neckShift), RetargetingConfigurations.NECK_CORRECTION_SHIFT, NeckShift(neckShift));

        public void RequestUpdateArmSpread(float armSpread) =>
            Apply(c => c.armSpread = ArmSpread(armSpread), nameof(RetargetedSkinConfigurationsComponent.armSpread));

        public void RequestCommitArmSpread(float armSpread) =>
            Commit(c => c.armSpread = ArmSpread(armSpread), nameof(RetargetedSkinConfigurationsComponent.armSpread), RetargetingConfigurations.ARM_ADJUSTMENTS_SPREAD, ArmSpread(armSpread));

        public void RequestUpdateArmPreRoll(float armPreRoll) =>
            Apply(c => c.armPreRoll = ArmPreRoll(armPreRoll), nameof(RetargetedSkinConfigurationsComponent.armPreRoll));

        public void RequestCommitArmPreRoll(float armPreRoll) =>
            Commit(c => c.armPreRoll = ArmPreRoll(armPreRoll), nameof(RetargetedSkinConfigurationsComponent.armPreRoll), RetargetingConfigurations.ARM_ADJUSTMENTS_PRE_ROLL, ArmPreRoll(armPreRoll));

        /// <summary>
        /// The thumb offset is stored and tracked as given, with no clamp.
        /// </summary>
        public void RequestCommitThumbAdjustment(Vector3 offset)
        {
            if (Apply(c => c.thumbRotationOffset = offset, nameof(RetargetedSkinConfigurationsComponent.thumbRotationOffset)))
                _mixPanelTrackingManager?.TrackRetargetingOptionConfigured(RetargetingConfigurations.THUMB_ADJUSTMENTS_OFFSET, offset);
        }

        /// <summary>
        /// The mirror mode is stored as given and tracked as the enum value.
        /// </summary>
        public void RequestCommitThumbMirrorMode(ThumbMirrorMode mode)
        {
            if (Apply(c => c.thumbMirrorMode = mode, nameof(RetargetedSkinConfigurationsComponent.thumbMirrorMode)))
                _mixPanelTrackingManager?.TrackRetargetingOptionConfigured(RetargetingConfigurations.THUMB_ADJUSTMENTS_MIRRORMODE, mode);
        }
    }
}
