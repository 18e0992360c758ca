namespace Entities.Helper {
    /// <summary>Which side of a bar or segment a drag moves. The timeline's handlers, views and presenter name the
    /// sides differently; each spelling is a member with the same value.</summary>
    public enum ResizeHandlerSide {
        NotFound = 0,
        Middle = NotFound,
        Both = NotFound,
        Left = 1,
        LEFT = Left,
        Start = Left,
        Right = 2,
        RIGHT = Right,
        End = Right,
    }
}
