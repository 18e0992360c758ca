namespace Entities.Helper {
    /// <summary>The Coil Pro tracking quality, from the residual of the glove's location solve (lower is better).</summary>
    public enum CoilResidualQuality {
        Excellent,
        Good,
        Stable,
        Poor,
        Disruptive
    }
}
