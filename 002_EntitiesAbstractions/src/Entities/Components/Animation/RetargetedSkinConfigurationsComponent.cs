/*
 * Holds the retargeting settings as public fields. These are plain data set directly rather than
 * through SetProperty, so changing them raises no change report.
 */
using System.Numerics;

namespace Entities.Components.Animation {
    /// <summary>On a character: how an actor's motion is fitted onto its skeleton.</summary>
    public class RetargetedSkinConfigurationsComponent : EntityComponent {
        public enum ThumbMirrorMode {
            None,
            MirrorX,
            MirrorY,
            MirrorZ
        }

        public float shoulderHeight;
        public float shoulderShift;
        public float neckShift;
        public float armSpread;
        public float armPreRoll;
        /// <summary>
        /// The correction, roll extraction and adjustment switches default to on; mirroring and
        /// aiming for the thumbs default to off.
        /// </summary>
        public bool shoulderCorrectionEnabled = true;
        public bool neckCorrectionEnabled = true;
        public bool mirrorCharacterMeshEnabled;
        public bool rollExtractionEnabled = true;
        public bool aimForThumbsEnabled;
        public bool armAdjustmentsEnabled = true;
        public bool thumbAdjustmentsEnabled = true;
        public Vector3 thumbRotationOffset;
        public ThumbMirrorMode thumbMirrorMode;
    }
}
