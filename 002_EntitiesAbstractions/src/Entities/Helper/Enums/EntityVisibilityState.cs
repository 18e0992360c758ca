using System.ComponentModel;

namespace Entities.Helper.Enums {
    /// <summary>How an entity is shown: fully, ghosted, hidden, or shown with its mesh hidden.</summary>
    public enum EntityVisibilityState {
        [Description("Shown")]
        Default = 0,
        Both = Default,
        FULLY_VISIBLE = Default,
        SHOWN = Default,
        ShowEntity = Default,
        [Description("Ghosted")]
        Semi = 1,
        GHOSTED = Semi,
        [Description("Hidden")]
        Hide = 2,
        HIDE = Hide,
        Hidden = Hide,
        HIDDEN = Hide,
        [Description("Mesh hidden")]
        ShowEntityWithMeshHidden = 3
    }
}
