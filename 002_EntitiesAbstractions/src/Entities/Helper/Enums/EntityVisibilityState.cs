namespace Entities.Helper.Enums {
    /// <summary>How an entity is shown: fully, ghosted, hidden, or shown with its mesh hidden.</summary>
    public enum EntityVisibilityState {
        Default = 0,
        Both = Default,
        FULLY_VISIBLE = Default,
        SHOWN = Default,
        ShowEntity = Default,
        Semi = 1,
        GHOSTED = Semi,
        Hide = 2,
        HIDE = Hide,
        Hidden = Hide,
        HIDDEN = Hide,
        ShowEntityWithMeshHidden = 3
    }
}
