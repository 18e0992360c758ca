namespace Entities.Components.LiveInput {
    /// <summary>A face capture device (the phone app).</summary>
    public class FaceCaptureComponent : BaseLiveInputComponent {
    }
}
