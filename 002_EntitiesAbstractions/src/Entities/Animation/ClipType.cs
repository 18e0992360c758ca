namespace Entities.Animation {
    /// <summary>How a clip player plays past the end of its range.</summary>
    public enum ClipType {
        Single = 0,
        Loop = 1,
    }
}
