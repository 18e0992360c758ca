/*
 * Presenter contract for the retargeting options view, with one Request method per control.
 * Boolean setters switch features on or off. The five float values come in Update and Commit
 * pairs. The thumb offset and the thumb mirror mode have only commit calls. The members mirror the
 * fields of RetargetingOptionsData.
 */
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using System;
using System.Numerics;
using static Entities.Components.Animation.RetargetedSkinConfigurationsComponent;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters {
    public interface IRetargetingOptionsPresenter : IPresenter<IRetargetingOptionsPresenter, IRetargetingOptionsView>, IDisposable {
        public void SetUpPresenterData();
        public void RequestSetMirrorCharacterMesh(bool state);
        public void RequestSetRollExtraction(bool state);
        public void RequestSetAimForThumbs(bool state);
        public void RequestSetShoulderAdjustmentsState(bool state);
        public void RequestSetNeckAdjustmentsState(bool state);
        public void RequestSetArmAdjustments(bool state);
        public void RequestSetThumbAdjustments(bool state);
        /// <summary>
        /// RetargetingOptionsData declares -35 to 35 for each of these five values. Nothing in
        /// these signatures enforces that range.
        /// </summary>
        public void RequestUpdateShoulderHeightValue(float shoulderHeight);
        public void RequestCommitShoulderHeightValue(float shoulderHeight);
        public void RequestUpdateShoulderShift(float shoulderShift);
        public void RequestCommitShoulderShift(float shoulderShift);
        public void RequestUpdateNeckShift(float shoulderShift);
        public void RequestCommitNeckShift(float shoulderShift);
        public void RequestUpdateArmSpread(float armSpread);
        public void RequestCommitArmSpread(float armSpread);
        public void RequestUpdateArmPreRoll(float armPreRoll);
        public void RequestCommitArmPreRoll(float armPreRoll);
        /// <summary>
        /// The using directive makes this System.Numerics.Vector3, not Unity's vector type.
        /// </summary>
        public void RequestCommitThumbAdjustment(Vector3 offset);
        public void RequestCommitThumbMirrorMode(ThumbMirrorMode mode);
    }

}
