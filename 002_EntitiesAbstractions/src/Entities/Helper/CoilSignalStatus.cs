namespace Entities.Helper {
    /// <summary>What a Smartglove's location sensor reports of the Coil Pro's field.</summary>
    public enum CoilSignalStatus {
        SignalNone,
        SignalFound,
        FlipUndecided,
        Error
    }
}
