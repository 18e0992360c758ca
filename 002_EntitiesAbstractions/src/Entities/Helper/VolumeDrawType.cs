namespace Entities.Helper {
    /// <summary>How the Coil Pro residual volume draws.</summary>
    public enum VolumeDrawType {
        Full = 0,
        Outline = 1,
        Slice = 2
    }
}
