using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a body capture suit.</summary>
    public class BodyCaptureLiveAction : BaseLiveAction {
        public BodyCaptureLiveAction(BodyCaptureComponent device) : base(device) { }
    }
}
