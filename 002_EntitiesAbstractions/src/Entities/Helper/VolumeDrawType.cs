using System.ComponentModel;

namespace Entities.Helper {
    /// <summary>How the Coil Pro residual volume draws.</summary>
    public enum VolumeDrawType {
        [Description("Full volume")]
        Full = 0,
        [Description("Outline")]
        Outline = 1,
        [Description("Horizontal slice")]
        Slice = 2
    }
}
