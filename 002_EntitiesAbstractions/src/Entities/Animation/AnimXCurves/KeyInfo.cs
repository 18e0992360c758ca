using EntityTypes;

namespace Entities.Animation.AnimXCurves {
    /// <summary>A copy of one key of a <see cref="FloatCurve"/>: edit it and hand it back with SetKeyInfo.</summary>
    public struct KeyInfo {
        public int index;
        public TimeLong time;
        public float value;
        /// <summary>When set, the span after this key is a straight line whatever the curve's key type.</summary>
        public bool linearInterpolation;
        public KeyTangent tanIn;
        public KeyTangent tanOut;
    }
}
