namespace Entities.Animation.AnimXCurves {
    /// <summary>A bezier handle of a key: its offset from the key in seconds (x) and in value (y).</summary>
    public struct KeyTangent {
        public float x;
        public float y;

        public KeyTangent(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }
}
