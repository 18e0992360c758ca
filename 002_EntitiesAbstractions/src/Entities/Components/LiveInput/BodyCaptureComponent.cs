namespace Entities.Components.LiveInput {
    /// <summary>A body capture device (Smartsuit Pro).</summary>
    public class BodyCaptureComponent : BaseLiveInputComponent {
    }
}
