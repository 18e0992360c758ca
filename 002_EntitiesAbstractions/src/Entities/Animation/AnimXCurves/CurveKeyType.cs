namespace Entities.Animation.AnimXCurves {
    /// <summary>How a curve interpolates between its keys.</summary>
    public enum CurveKeyType {
        Linear = 0,
        Bezier = 1,
        Constant = 2,
    }
}
