/*
 * Holds face capture correction settings as a value with member-wise equality.
 * FaceCaptureConstraint's setter compares the new copy with the current one and raises its change
 * event only when they differ.
 */
using System;

namespace Entities.Animation.Constraints {
    /// <summary>Corrections applied to face capture: per-region multipliers, eye-blink ranges and eye syncing.
    /// A value type: copies are edited and handed back.</summary>
    public struct FaceCorrectionConfiguration : IEquatable<FaceCorrectionConfiguration> {
        /// <summary>
        /// Multipliers and blink maxima start at 1, dead zones at 0 and the eye-sync threshold at
        /// 0.1. All five bool flags keep their default of false.
        /// </summary>
        public static readonly FaceCorrectionConfiguration DEFAULT = new FaceCorrectionConfiguration {
            EyesMult = 1f, BrowsMult = 1f, JawMult = 1f, MouthMult = 1f,
            LeftBlinkingMax = 1f, RightBlinkingMax = 1f, LeftBlinkingDeadZone = 0f, RightBlinkingDeadZone = 0f,
            SyncEyesThreshold = 0.1f,
        };

        public float EyesMult;
        public float BrowsMult;
        public float JawMult;
        public float MouthMult;
        public float LeftBlinkingMax;
        public float RightBlinkingMax;
        public float LeftBlinkingDeadZone;
        public float RightBlinkingDeadZone;
        public float SyncEyesThreshold;
        public bool ApplyAutoCorrections;
        public bool ApplyMultipliers;
        public bool ApplyEyeBlinkRange;
        public bool IsApplyEyesSync;
        public bool IsCalibrationRunning;

        /// <summary>
        /// Compares every field with ==, so float fields must be exactly equal.
        /// </summary>
        public bool Equals(FaceCorrectionConfiguration other) =>
            EyesMult == other.EyesMult && BrowsMult == other.BrowsMult && JawMult == other.JawMult && MouthMult == other.MouthMult &&
            LeftBlinkingMax == other.LeftBlinkingMax && RightBlinkingMax == other.RightBlinkingMax &&
            LeftBlinkingDeadZone == other.LeftBlinkingDeadZone && RightBlinkingDeadZone == other.RightBlinkingDeadZone &&
            SyncEyesThreshold == other.SyncEyesThreshold && ApplyAutoCorrections == other.ApplyAutoCorrections &&
            ApplyMultipliers == other.ApplyMultipliers && ApplyEyeBlinkRange == other.ApplyEyeBlinkRange &&
            IsApplyEyesSync == other.IsApplyEyesSync && IsCalibrationRunning == other.IsCalibrationRunning;

        public override bool Equals(object obj) => obj is FaceCorrectionConfiguration other && Equals(other);

        /// <summary>
        /// HashCode.Combine takes at most eight values, so the fourteen fields are hashed in groups
        /// of four, five and five, and those three hashes are combined. The same fields are used as
        /// in Equals, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(HashCode.Combine(EyesMult, BrowsMult, JawMult, MouthMult),
            HashCode.Combine(LeftBlinkingMax, RightBlinkingMax, LeftBlinkingDeadZone, RightBlinkingDeadZone, SyncEyesThreshold),
            HashCode.Combine(ApplyAutoCorrections, ApplyMultipliers, ApplyEyeBlinkRange, IsApplyEyesSync, IsCalibrationRunning));
    }
}
