using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a face capture device.</summary>
    public class FaceCaptureLiveAction : BaseLiveAction {
        public FaceCaptureLiveAction(FaceCaptureComponent device) : base(device) { }
    }
}
