namespace Entities.Animation.ClipPlayer {
    /// <summary>What a take is: a plain take, a group of clips played together, or a take that plays in a loop.</summary>
    public enum ClipType {
        Default = 0,
        Group = 1,
        MULTI = Group,
        Loop = 2,
    }
}
