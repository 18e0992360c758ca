namespace Entities.Animation.AnimatablePaths {
    /// <summary>A named shortcut to one curve of a layer: the key of the layer's animatable target and the curve's path
    /// under it.</summary>
    public class CurveReference {
        public string Label { get; }
        public string AnimatableKey { get; }
        public string CurvePath { get; }

        public CurveReference(string label, string animatableKey, string curvePath) {
            Label = label;
            AnimatableKey = animatableKey;
            CurvePath = curvePath;
        }
    }
}
