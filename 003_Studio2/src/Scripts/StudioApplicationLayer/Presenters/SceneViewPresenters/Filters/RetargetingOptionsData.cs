/*
 * Holds one snapshot of retargeting settings: five slider values that share the same limits, seven
 * feature switches, a thumb rotation offset, a thumb mirror mode, and a flag saying whether
 * retargeting is present at all.
 */
using EntityTypes;
using System.Numerics;
using static Entities.Components.Animation.RetargetedSkinConfigurationsComponent;

namespace Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters {
    public struct RetargetingOptionsData {
        /// <summary>
        /// Every slider uses the range -35 to 35, a span of 70. The struct only declares these
        /// limits and does not clamp its fields to them.
        /// </summary>
        public const float SHOULDER_HEIGHT_MIN_VALUE = -35f;
        public const float SHOULDER_HEIGHT_MAX_VALUE = 35f;
        public const float SHOULDER_SHIFT_MIN_VALUE = -35f;
        public const float SHOULDER_SHIFT_MAX_VALUE = 35f;
        public const float NECK_SHIFT_MIN_VALUE = -35f;
        public const float NECK_SHIFT_MAX_VALUE = 35f;
        public const float ARM_SPREAD_MIN_VALUE = -35f;
        public const float ARM_SPREAD_MAX_VALUE = 35f;
        public const float ARM_PRE_ROLL_MIN_VALUE = -35f;
        public const float ARM_PRE_ROLL_MAX_VALUE = 35f;

        public bool HasRetargeting;
        public float shoulderHeight;
        public float shoulderShift;
        public float neckShift;
        public float armSpread;
        public float armPreRoll;
        public bool shoulderCorrectionEnabled;
        public bool neckCorrectionEnabled;
        public bool mirrorCharacterMeshEnabled;
        public bool rollExtractionEnabled;
        public bool aimForThumbsEnabled;
        public bool armAdjustmentsEnabled;
        public bool thumbAdjustmentsEnabled;
        /// <summary>
        /// This is System.Numerics.Vector3, not Unity's vector, the same type the retargeting
        /// presenter's thumb commit call takes.
        /// </summary>
        public Vector3 thumbRotationOffset;
        public ThumbMirrorMode thumbMirrorMode;

    }
}
