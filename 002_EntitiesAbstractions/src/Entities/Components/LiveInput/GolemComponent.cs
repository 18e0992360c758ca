namespace Entities.Components.LiveInput {
    /// <summary>A body capture device that is a Sony motion sensor set (Golem) rather than a Smartsuit Pro.</summary>
    public class GolemComponent : BodyCaptureComponent {
    }
}
