namespace Entities.Components.LiveInput {
    /// <summary>A face capture device (the phone app).</summary>
    public class FaceCaptureComponent : BaseLiveInputComponent {
        /// <summary>Whether the connected app applies expression auto-corrections (newer app versions).</summary>
        public bool SupportsAutoCorrections { get; set; }
    }
}
